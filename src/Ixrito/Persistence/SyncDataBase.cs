using System;
using System.IO;

namespace Ixrito.Persistence
{
    /// <summary>
    /// Progress that is saved on the device and synced with the cloud: the account it belongs to
    /// ("none" on a device never signed in), a save tag that advances each time changed progress is
    /// saved, the block balance and the unlocked items. Subclasses add their own values.
    /// </summary>
    public abstract class SyncDataBase
    {
        private const string FileTag = "IXRITO_SAVE";

        public string GoogleID = "none";
        public int SaveTag;
        /// <summary>
        /// The SaveVersion of the build that wrote the save this was loaded from.
        /// </summary>
        public int Version;
        public int Blocks;
        public ItemLocks Items = new ItemLocks();

        /// <summary>
        /// This build's save version.
        /// </summary>
        public abstract int SaveVersion { get; }

        public void Save(BinaryWriter writer)
        {
            writer.Write(FileTag);
            writer.Write(SaveVersion);
            writer.Write(GoogleID);
            writer.Write(SaveTag);
            writer.Write(Blocks);
            Items.Save(writer);
            SaveData(writer);
        }

        /// <summary>
        /// Throws on data that is not a save. A save from a newer build is read only up to its
        /// tag, as the rest of it may be laid out differently.
        /// </summary>
        public void Load(BinaryReader reader)
        {
            if (reader.ReadString() != FileTag)
            {
                throw new InvalidDataException("Not a save");
            }

            Version = reader.ReadInt32();
            GoogleID = reader.ReadString();
            SaveTag = reader.ReadInt32();

            if (Version <= SaveVersion)
            {
                Blocks = reader.ReadInt32();
                Items.Load(reader);
                LoadData(reader);
            }
        }

        public void SetToDefault(string googleId)
        {
            GoogleID = googleId;
            SaveTag = 0;
            Version = SaveVersion;
            Blocks = 0;
            Items.Clear();
            ResetData();
        }

        /// <summary>
        /// Takes every value of other, through its saved form.
        /// </summary>
        public void Replace(SyncDataBase other)
        {
            MemoryStream stream = new MemoryStream();
            other.Save(new BinaryWriter(stream));
            stream.Position = 0;
            Load(new BinaryReader(stream));
        }

        /// <summary>
        /// progressOnly leaves the account and the save tag out of the comparison.
        /// </summary>
        public bool IsEqual(SyncDataBase other, bool progressOnly)
        {
            bool equal = Blocks == other.Blocks && Items.IsEqual(other.Items) && IsDataEqual(other);

            if (!progressOnly)
            {
                equal = equal && GoogleID == other.GoogleID && SaveTag == other.SaveTag;
            }

            return equal;
        }

        /// <summary>
        /// Keeps the best of both: the larger balance and every item unlocked on either side.
        /// </summary>
        public void Merge(SyncDataBase other)
        {
            Blocks = Math.Max(Blocks, other.Blocks);
            Items.Merge(other.Items);
            MergeData(other);
        }

        protected abstract void SaveData(BinaryWriter writer);

        protected abstract void LoadData(BinaryReader reader);

        protected abstract void ResetData();

        protected abstract bool IsDataEqual(SyncDataBase other);

        protected abstract void MergeData(SyncDataBase other);
    }
}
