/*
 * Reconciles a local save of type T with one cloud saved-game file on Google Play Games, driven by
 * a per-frame state machine in Update. Sync only stores the requested data and raises a flag. On
 * the next idle frame, Update opens the file, and the platform callbacks OnCompleted and
 * OnBinaryDataRead fill _metadata and _toSave after comparing Google IDs, version fields and save
 * tags, then set _syncDone. When both metadata and bytes exist, Update commits them and waits for
 * OnComitted before copying the local data into the static LastSyncedData. Each request ends in
 * CLOSING, which reports the reset, save and newer-build flags through OnSyncDone and returns to
 * IDLE.
 */
using Ixrito.GPG;
using Ixrito.Persistence;
using System;
using UnityEngine;
using UnityEngine.Analytics;

using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

namespace Ixrito.GPG {
	/// <summary>
	/// Handles all requests to interface with Google's cloud cloud save
	/// </summary>
	public class GPGSync<T> : MonoBehaviour where T : SyncDataBase, new()
    {
        private enum STATE
        {
            LIMBO,
            IDLE,
            SYNCING,
            COMMITTING,
            CLOSING
        }

        /// <summary>
        /// Static, so every instance reads and writes the same cloud file.
        /// </summary>
        private static string _fileName = "persistent.bin";
        private SavedGameMetadataUpdate _updateMetaData;
        private STATE _state = STATE.LIMBO;
        private ISavedGameMetadata _metadata;
        /// <summary>
        /// Serialized bytes to upload; left null when the comparison decides nothing should be
        /// written, which makes Update close without committing.
        /// </summary>
        private byte[] _toSave = null;
        private bool _startSync = false;
        private bool _syncDone = false;
        private bool _committingDone = false;
        /// <summary>
        /// Output flag passed first to OnSyncDone: the caller should reload from the reconciled
        /// data.
        /// </summary>
        private bool _resetGame = false;
        /// <summary>
        /// Output flag passed second to OnSyncDone; it is set independently of _toSave, so a sync
        /// can report save=true with nothing uploaded, or upload with save=false.
        /// </summary>
        private bool _save = false;
        private bool _cloudSaveIsFromNewerBuild = false;
        /// <summary>
        /// Static, so it is shared by all GPGSync instances with the same T; it is updated through
        /// Replace rather than reassigned.
        /// </summary>
        public static T LastSyncedData = new T();
        private T _localData;
        private T _requestedData;
        /// <summary>
        /// Static, and stamped when an authenticated sync starts rather than when it succeeds, so
        /// failed syncs also delay the next TimeToSync.
        /// </summary>
        private static float _lastSyncedTime = 0.0f;

        // the output
        public Action<bool, bool, bool> OnSyncDone = null;

        /// <summary>
        /// Returns true when it's time to sync since last sync
        /// </summary>
        public bool TimeToSync()
        {
            // With the 180 s interval and a last sync at 100 s of unscaled time, this turns true
            // after 280 s; before the first sync it turns true once 180 s have passed since
            // startup.
            return (Time.unscaledTime > _lastSyncedTime + _syncInterval);
        }

        // Once every ( X ) seconds should be plenty
        private float _syncInterval = 180; // seconds

        void Update()
        {
            switch (_state)
            {
                // First frame only: clears the output flags before any request is handled.
                case STATE.LIMBO:
                    _resetGame = false;
                    _save = false;
                    _cloudSaveIsFromNewerBuild = false;
                    _state = STATE.IDLE;
                    break;

                case STATE.IDLE:
                    if (_startSync)
                    {
                        _startSync = false;
                        // The data is snapshotted here, so a Sync call during this run is only
                        // taken up after CLOSING returns to IDLE.
                        _localData = _requestedData;

                        // reset outputs
                        _resetGame = false;
                        _cloudSaveIsFromNewerBuild = false;

                        // Cleared so that metadata or bytes left over from a previous sync can
                        // never be committed by this one.
                        _metadata = null;
                        _toSave = null;

                        if (GPGInterface.IsAuthenticated())
                        {
                            _syncDone = false;
                            _lastSyncedTime = Time.unscaledTime;
                            Debug.Log("ZERO_FLAG - OpenSavedGame");
                            OpenWithManualConflictResolution();
                            _state = STATE.SYNCING;
                        }
                        else
                        {
                            // When not signed in, nothing is opened, and OnSyncDone fires next
                            // frame with all three flags false.
                            _state = STATE.CLOSING;
                        }
                    }
                    break;

                case STATE.SYNCING:
                    // _syncDone comes either from OnCompleted on an open failure or from
                    // OnBinaryDataRead after any read result.
                    if (_syncDone)
                    {
                        _syncDone = false;
                        _committingDone = true;

                        if (_metadata != null)
                        {
                            if( _toSave != null)
                            {
                                SavedGameMetadataUpdate.Builder builder = new SavedGameMetadataUpdate.Builder();
                                // An empty builder yields an update that leaves the save's
                                // description and other metadata unchanged.
                                _updateMetaData = builder.Build();
                                Debug.Log("ZERO_FLAG - CommitUpdate");
                                // Cleared before the commit call so that only OnComitted can
                                // release the COMMITTING state.
                                _committingDone = false;
                                CommitUpdate();
                                _state = STATE.COMMITTING;
                            }
                            else
                            {
                                Debug.Log("ZERO_FLAG - No data to save");
                                _state = STATE.CLOSING;
                            }
                        }
                        else
                        {
                            Debug.Log("ZERO_FLAG - No metadata");
                            _state = STATE.CLOSING;
                        }
                    }
                    break;

                case STATE.COMMITTING:
                    // OnComitted sets the flag without checking the status, so LastSyncedData is
                    // replaced even when the commit did not succeed.
                    if (_committingDone)
                    {
                        _committingDone = false;
                        Debug.Log("ZERO_FLAG - Replace");
                        LastSyncedData.Replace(_localData);
                        _state = STATE.CLOSING;
                    }
                    break;

                case STATE.CLOSING:
                    // Reached by every path, including unauthenticated, failed and no-op syncs, so
                    // each request produces exactly one OnSyncDone.
                    if( OnSyncDone != null )
                    {
                        OnSyncDone(_resetGame, _save, _cloudSaveIsFromNewerBuild);
                    }

                    _resetGame = false;
                    _save = false;
                    _cloudSaveIsFromNewerBuild = false;

                    _state = STATE.IDLE;
                    break;
            }
        }

        /// <summary>
        /// Two calls before the next idle frame coalesce, and only the latest data is synced.
        /// </summary>
        public void Sync(T localData)
        {
            Debug.Log("ZERO_FLAG - Request sync");
            // Taken up when the sync starts, so a sync in flight keeps the data it compared.
            _requestedData = localData;
            _startSync = true;
        }

        private void OnConflict(IConflictResolver resolver, ISavedGameMetadata original, byte[] originalData, ISavedGameMetadata unmerged, byte[] unmergedData)
        {        
            Debug.Log("ZERO_FLAG - OnConflict");
            // On a conflict the original version is always chosen, so the unmerged copy is
            // dropped.
            resolver.ChooseMetadata(original);
        }

        /// <summary>
        /// On success _syncDone is left for OnBinaryDataRead to set; on failure _metadata is
        /// cleared, so Update goes straight to CLOSING.
        /// </summary>
        private void OnCompleted( SavedGameRequestStatus status, ISavedGameMetadata metadata )
        {
            Debug.Log("ZERO_FLAG - OnCompleted");
            if (status == SavedGameRequestStatus.Success)
            {
                _metadata = metadata;
                ReadBinaryData(metadata);
            }
            else
            {
                Debug.Log("ZERO_FLAG - Status:" + status.ToString());
                _metadata = null;
                // No data saved
                _syncDone = true;
            }
        }

        /// <summary>
        /// Decides which side wins and what to upload. An empty file gets local data, a newer-build
        /// file is left alone, a file from another account replaces local, and otherwise save tags
        /// decide. Equal tags with differing data are merged. A read failure leaves _toSave null,
        /// so nothing is committed.
        /// </summary>
        private void OnBinaryDataRead( SavedGameRequestStatus status, byte[] data )
        {
            T remoteData;
            System.IO.BinaryWriter writer;
            System.IO.BinaryReader reader;
            System.IO.MemoryStream stream;
            System.IO.MemoryStream streamResult;
            bool corruptedFile = false;

            Debug.Log("ZERO_FLAG - OnBinaryDataRead");

            if ( status == SavedGameRequestStatus.Success )
            {
                // No data saved yet
                if ( data == null || data.Length == 0 )
                {
                    Debug.Log("ZERO_FLAG - empty file");
                    streamResult = new System.IO.MemoryStream();
                    writer = new System.IO.BinaryWriter(streamResult);
                    // if saved data is from local device with no google id
                    // or is already under this google id
                    if (_localData.GoogleID.Equals("none") || _localData.GoogleID.Equals(UserID()))
                    {
                        // Local data is unclaimed ("none") or already belongs to this account, so
                        // it is claimed for the current user and uploaded; otherwise local
                        // progress belongs to a different account and is reset to defaults for
                        // this one.
                        _localData.GoogleID = UserID();
                        _save = true;
                        Debug.Log("ZERO_FLAG - upload local file");
                    }
                    else
                    {
                        _resetGame = true;
                        _localData.SetToDefault(UserID());// != googleID
                        _save = true;
                        Debug.Log("ZERO_FLAG - Reset game");
					}
                    // Whichever branch ran, the resulting local data becomes the first cloud copy.
                    _localData.Save(writer);
                    _toSave = streamResult.ToArray();
                    writer.Close();
                    streamResult.Close();
                }
                else
                {
                    // We have saved data, deserialize the string and check time played.
                    stream = new System.IO.MemoryStream(data);
                    reader = new System.IO.BinaryReader(stream);
                    remoteData = new T();
                    try
                    {
                        // On a failed Load, remoteData may be partly filled; corruptedFile then
                        // skips every remote comparison and falls into the local-wins branch,
                        // which overwrites the cloud file.
                        remoteData.Load(reader);
                    }
                    catch( Exception )
                    {
                        Analytics.CustomEvent("Cloud.Save.File.Corrupt");
                        Debug.Log("ZERO_FLAG - corrupt file");
                        corruptedFile = true;
					}

                    Debug.Log("ZERO_FLAG - online id:" + remoteData.GoogleID);
                    Debug.Log("ZERO_FLAG - online save tag:" + remoteData.SaveTag);
                    Debug.Log("ZERO_FLAG - local id:" + _localData.GoogleID);
                    Debug.Log("ZERO_FLAG - local save tag:" + _localData.SaveTag);

                    // Both fields are read from the cloud copy; when Version exceeds SaveVersion
                    // nothing is written or replaced, _toSave stays null, and only the newer-build
                    // flag reaches the caller.
                    if (!corruptedFile && remoteData.Version > remoteData.SaveVersion)
                    {
                        // Game, doesn't save
                        _save = false;
                        // Doesn't reset
                        _resetGame = false;
                        _cloudSaveIsFromNewerBuild = true;
                        Debug.Log("ZERO_FLAG - save file is from newer version of the game.");
                    }
                    else if ( !corruptedFile && ( _localData.GoogleID.Equals("none") 
                        || !_localData.GoogleID.Equals( remoteData.GoogleID ) ) )
                    {
                        // Local data has no google id or isn't from the local device
                        // Save remote data directly
                        remoteData.GoogleID = UserID();
                        // Account mismatch beats save tags: the cloud copy wins even if local
                        // SaveTag is higher, is stamped with the current user id, and is uploaded
                        // again.
                        _localData.Replace( remoteData );
                        LastSyncedData.Replace(remoteData);

                        // Re-save the file with new google id
                        _save = true;
                        streamResult = new System.IO.MemoryStream();
                        writer = new System.IO.BinaryWriter(streamResult);
                        _localData.Save(writer);
                        _toSave = streamResult.ToArray();
                        writer.Close();
                        streamResult.Close();

                        // Reload game to make stick
                        _resetGame = true;
                        Debug.Log("ZERO_FLAG - Local replaced with online data");
                    }
                    else if ( corruptedFile || _localData.SaveTag > remoteData.SaveTag )
                    {
                        // Local save more recent
                        streamResult = new System.IO.MemoryStream();
                        // Example: a local tag of 7 against a cloud tag of 5 (or an unreadable
                        // cloud file) uploads local data, while _save and _resetGame stay false
                        // because local already holds the winning data.
                        writer = new System.IO.BinaryWriter(streamResult);
                        _localData.Save(writer);
                        _toSave = streamResult.ToArray();
                        writer.Close();
                        streamResult.Close();
                        Debug.Log("ZERO_FLAG - Local save newer");
                    }
                    else if ( _localData.SaveTag < remoteData.SaveTag )
                    {
                        // Local save older gets replaced
                        _localData.Replace(remoteData);
                        // Example: a local tag of 5 against a cloud tag of 7 replaces local with
                        // cloud data; no bytes are prepared, so nothing is committed, and the
                        // caller receives reset and save as true.
                        LastSyncedData.Replace(remoteData);
                        _save = true;
                        _resetGame = true;
                        Debug.Log("ZERO_FLAG - Local save older replaced with online data");
                    }
                    else if (!_localData.IsEqual(remoteData, true))
                    {
                        // Remote and local save tags are the same
                        // but local data has diverged
                        _localData.Merge( remoteData );
                        // The tag is bumped so the merge outranks other copies: with both at 4,
                        // the merge is uploaded as 5, and a device still at 4 will then take the
                        // cloud data on its next sync.
                        _localData.SaveTag++;  

                        streamResult = new System.IO.MemoryStream();
                        writer = new System.IO.BinaryWriter(streamResult);
                        _localData.Save(writer);
                        _toSave = streamResult.ToArray();
                        writer.Close();
                        streamResult.Close();

                        // Reload game to make stick
                        _resetGame = true;
                        _save = true;
                        Debug.Log("ZERO_FLAG - Local/online save equal but conflicted");
                    }
                    else
                    {
                        // Saved timestamps are the same, data is already synced to what's in the cloud, do nothing.         
                        LastSyncedData.Replace( remoteData );
                        // Nothing is uploaded; only LastSyncedData is refreshed to the cloud copy.
                        Debug.Log("ZERO_FLAG - Local/online save equal");
                    }

                    reader.Close();
                    stream.Close();
                }
            }
            else
            {
                Debug.Log("ZERO_FLAG - OnBinaryDataRead Failed");
            }
            // Set on every path, including a failed read, so Update never stays in SYNCING after a
            // read returns.
            _syncDone = true;
        }

        /// <summary>
        /// Status and metadata are ignored; reaching this callback is enough to end COMMITTING.
        /// </summary>
        private void OnComitted( SavedGameRequestStatus status, ISavedGameMetadata metadata )
        {       
            _committingDone = true;
            Debug.Log("ZERO_FLAG - OnSynced");
        }

        private void OpenWithManualConflictResolution()
        {
            // ReadCacheOrNetwork lets a cached copy serve the open, and conflicts go to OnConflict
            // before OnCompleted is called.
            PlayGamesPlatform.Instance.SavedGame.OpenWithManualConflictResolution( _fileName, DataSource.ReadCacheOrNetwork, true, OnConflict, OnCompleted );
        }

        private void CommitUpdate()
        {
            // Commits against the metadata returned by the open, which must still be set when
            // COMMITTING starts.
            PlayGamesPlatform.Instance.SavedGame.CommitUpdate( _metadata, _updateMetaData, _toSave, OnComitted );
        }

        private void ReadBinaryData(ISavedGameMetadata metadata)
        {
            PlayGamesPlatform.Instance.SavedGame.ReadBinaryData( metadata, OnBinaryDataRead );
        }

        /// <summary>
        /// The id compared with and written into each save's GoogleID.
        /// </summary>
        private string UserID()
        {
            return PlayGamesPlatform.Instance.localUser.id;
        }
    }
}
