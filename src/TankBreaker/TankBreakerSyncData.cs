/*
 * Adds the high score to the shared save: it is written after the unlocked items, read back only
 * from saves whose version is at most 1, zeroed on reset, and merged by keeping the larger score.
 */
using System;
using System.IO;
using Ixrito.Persistence;

namespace TankBreaker
{
    /// <summary>
    /// The game's save: the shared progress plus the high score.
    /// </summary>
    public class TankBreakerSyncData : SyncDataBase
    {
        public int HighScore;

        public override int SaveVersion
        {
            get { return 1; }
        }

        protected override void SaveData(BinaryWriter writer)
        {
            writer.Write(HighScore);
        }

        protected override void LoadData(BinaryReader reader)
        {
            HighScore = reader.ReadInt32();
        }

        protected override void ResetData()
        {
            HighScore = 0;
        }

        protected override bool IsDataEqual(SyncDataBase other)
        {
            // The cast expects other to be a TankBreakerSyncData; any other subclass throws
            // InvalidCastException.
            return HighScore == ((TankBreakerSyncData)other).HighScore;
        }

        protected override void MergeData(SyncDataBase other)
        {
            HighScore = Math.Max(HighScore, ((TankBreakerSyncData)other).HighScore);
        }
    }
}
