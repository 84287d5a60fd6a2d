using System;
using System.Linq;
using Fenlaza.IDKit.Extensions;
using Fenlaza.IDKit.Enums;
using Fenlaza.IDKit.Helpers;
using Fenlaza.IDKit.Locking;
using Fenlaza.IDKit.Structures;
using Fenlaza.Sdk.Commons;
using Fenlaza.Sdk.Commons.Enums;

namespace Fenlaza.IDKit
{
    public class BaseConnection
    {
        protected static readonly object _parameterLock = new object();
        protected IntPtr ConnectionPtr;

        [ThreadStatic]
        internal static BaseConnection ThisThreadConnection;

        public void ClearDatabase()
        {
            HandleNativeCall(Native.IEngine_ClearDatabase);
        }

        /// <summary>
        /// Register template in database with auto generated ID value.
        /// </summary>
        /// <param name="user">Instance of <see cref="User"/> with at least one finger, face template or iris .
        /// </param>
        /// <returns>
        /// New automatically generated ID value. 
        /// </returns>
        public int RegisterUser(User user)
        {
            var id = 0;

            HandleUserNativeCall(user.WriteLock, () => Native.IEngine_RegisterUser(user, out id));
            return id;
        }

        /// <summary>
        /// Register user template in database with user defined ID value. 
        /// </summary>
        /// <param name="user">Instance of <see cref="User"/> with at least one finger, face template or iris .
        /// </param>
        /// <param name="id">User defined ID value.</param>
        /// <exception cref="IEngineUserAlreadyExistException">The ID value is already used.</exception>
        public void RegisterUserAs(User user, int id)
        {
            HandleUserNativeCall(user.WriteLock, () => Native.IEngine_RegisterUserAs(user, id));
        }


        /// <summary>
        /// Update user template in database.
        /// </summary>
        /// <remarks>
        /// You need to have all original finger, face and iris templates.
        /// </remarks>
        /// <param name="user">Instance of <see cref="User"/> with at least one finger, face template or iris </param>
        /// <param name="id">User defined ID value.</param>
        public void UpdateUser(User user, int id)
        {
            HandleUserNativeCall(user.WriteLock, () => Native.IEngine_UpdateUser(user, id));
        }

        /// <summary>
        /// Check if the user template with given ID value already exist in database.
        /// </summary>
        /// <param name="id">ID value.</param>
        /// <returns><c>true</c> if user exists, otherwise <c>false</c></returns>
        /// <example>
        /// bool exists = iDKit.DefaultConnection.UserExists(UserId);
        /// </example>
        public bool UserExists(int id)
        {
            var exists = 0;
            HandleNativeCall(() => Native.IEngine_UserExists(id, out exists));
            return exists == 1;
        }

        /// <summary>
        /// Get the user template from the database if it exists. 
        /// </summary>
        /// <param name="id"> ID value.</param>
        /// <returns>Instance of <see cref="User"/>  or null if the user was not found.
        /// </returns>
        public User GetUserIfExists(int id)
        {
            var user = IDKit.InitUser();

            try
            {
                var exists = 0;
                HandleNativeCall(() => Native.IEngine_GetUserIfExists(user, id, out exists));
                if (exists == 0)
                {
                    IDKit.FreeUser(user);
                    return null;
                }
            }
            catch
            {
                IDKit.FreeUser(user);
                throw;
            }
            return user;
        }

        /// <summary>
        /// Get the user template from the database. 
        /// </summary>
        /// <param name="id"> ID value.</param>
        /// <returns>Instance of <see cref="User"/> .
        /// </returns>
        public User GetUser(int id)
        {
            var user = IDKit.InitUser();

            try
            {
                HandleUserNativeCall(user.ReadLock, () => Native.IEngine_GetUser(user, id));
            }
            catch
            {
                IDKit.FreeUser(user);
                throw;
            }
            return user;
        }

        /// <summary>
        /// Remove the user from the database. 
        /// If the user does not exist or the database is locked, exception is thrown.
        /// </summary>
        /// <param name="id">ID value.</param>
        public void RemoveUser(int id)
        {
            HandleNativeCall(() => Native.IEngine_RemoveUser(id));
        }

        /// <summary>
        /// Get the number of templates stored in the database.
        /// </summary>
        /// <returns> Number of templates in the database.</returns>
        public int GetUserCount()
        {
            var count = 0;
            HandleNativeCall(() => Native.IEngine_GetUserCount(out count));
            return count;
        }

        /// <summary>
        /// Get all user IDs stored in the database.
        /// </summary>
        /// <returns> All user IDs stored in the database.
        /// </returns>
        public int[] GetAllUserIDs()
        {
            var collectionPtr = HandlePtrNativeCall(Native.IEngine_InitCollection, "Cannot initialize new collection");
            try
            {
                HandleNativeCall(() => Native.IEngine_GetAllUserIDs(collectionPtr));
                var count = 0;
                HandleNativeCall(() => Native.IEngine_GetCollectionSize(collectionPtr, out count));
                var ids = new int[count];
                HandleNativeCall(() => Native.IEngine_GetCollectionIDs(collectionPtr, ids, count));
                return ids;
            }
            finally
            {
                HandleNativeCall(() => Native.IEngine_FreeCollection(collectionPtr));
            }
        }

        /// <summary>
        /// Get IDs of users by given query in database.
        /// </summary>
        /// <param name="query">Query.</param>
        /// <returns> User IDs matching the query.
        /// </returns>
        public int[] GetUserIDsByQuery(string query)
        {
            var collectionPtr = HandlePtrNativeCall(Native.IEngine_InitCollection, "Cannot initialize new collection");
            try
            {
                HandleNativeCall(() => Native.IEngine_GetUserIDsByQuery(collectionPtr, query.ToNullTerminatedBytes()));
                var count = 0;
                HandleNativeCall(() => Native.IEngine_GetCollectionSize(collectionPtr, out count));
                var ids = new int[count];
                HandleNativeCall(() => Native.IEngine_GetCollectionIDs(collectionPtr, ids, count));
                return ids;
            }
            finally
            {
                HandleNativeCall(() => Native.IEngine_FreeCollection(collectionPtr));
            }
        }

        public SearchResult FindFingerprint(User user, int index)
        {
            var by = GetParameter(ConnectionParameter.CfgBestCandidatesCount);
            var ids = new int[by];
            var scores = new int[by];
            var bestIndexes = new int[by];
            HandleUserNativeCall(user.ReadLock, () => Native.IEngine_FindFingerprint(user, index, ids, bestIndexes, scores));
            return new SearchResult(ids, scores, bestIndexes);
        }

        public SearchResult FindFingerprintByQuery(User user, int index, string query)
        {
            var by = GetParameter(ConnectionParameter.CfgBestCandidatesCount);
            var ids = new int[by];
            var scores = new int[by];
            var bestIndexes = new int[by];
            HandleUserNativeCall(user.ReadLock, () => Native.IEngine_FindFingerprintByQuery(user, index, query.ToNullTerminatedBytes(), ids, bestIndexes, scores));
            return new SearchResult(ids, scores, bestIndexes, 0);
        }

        /// <summary>
        /// Match given in-memory templates with given user.
        /// </summary>
        /// <param name="user">User to match.</param>
        /// <param name="index">Fingerprint index</param> 
        /// <param name="templates">Fingerprints templates.</param>
        /// <returns><see cref="SearchResult"/></returns>
        public SearchResult FindFingerprintInMemory(User user, int index, byte[][] templates)
        {
            var by = GetParameter(ConnectionParameter.CfgBestCandidatesCount);
            var ids = new int[by];
            var scores = new int[by];
            var bestIndexes = new int[by];
            var pointers = new IntPtr[templates.Size()];
            var handles = new System.Runtime.InteropServices.GCHandle[templates.Size()];
            try
            {
                for (var i = 0; i < templates.Size(); i++)
                {
                    handles[i] = System.Runtime.InteropServices.GCHandle.Alloc(templates[i], System.Runtime.InteropServices.GCHandleType.Pinned);
                    pointers[i] = handles[i].AddrOfPinnedObject();
                }
                HandleUserNativeCall(user.ReadLock, () => Native.IEngine_FindFingerprintInMemory(user, index, pointers.Length, pointers, ids, bestIndexes, scores));
            }
            finally
            {
                foreach (var handle in handles)
                    if (handle.IsAllocated)
                        handle.Free();
            }

            return new SearchResult(ids, scores, bestIndexes, -1);
        }

        /// <summary>
        /// Match users in given id selection with given user.
        /// </summary>
        /// <param name="user">User to match.</param>
        /// <param name="index">Fingerprint index</param>
        /// <param name="selection">Users ids collection.</param>
        /// <returns><see cref="SearchResult"/></returns>
        public SearchResult FindFingerprintInSelection(User user, int index, int[] selection)
        {
            var by = GetParameter(ConnectionParameter.CfgBestCandidatesCount);
            var ids = new int[by];
            var scores = new int[by];
            var bestIndexes = new int[by];
            HandleUserNativeCall(user.ReadLock, () => Native.IEngine_FindFingerprintInSelection(user, index, selection.Size(), selection, ids, bestIndexes, scores));
            return new SearchResult(ids, scores, bestIndexes);
        }

        public SearchResult FindUser(User user)
        {
            var by = GetParameter(ConnectionParameter.CfgBestCandidatesCount);
            var ids = new int[by];
            var scores = new int[by];
            HandleUserNativeCall(user.ReadLock, () => Native.IEngine_FindUser(user, ids, scores));
            return new SearchResult(ids, scores);
        }

        /// <summary>
        /// Match users in given id selection with given user.
        /// </summary>
        /// <param name="user">User to match.</param>
        /// <param name="selection">Users ids collection.</param>
        /// <returns><see cref="SearchResult"/></returns>
        public SearchResult FindUserInSelection(User user, int[] selection)
        {
            var by = GetParameter(ConnectionParameter.CfgBestCandidatesCount);
            var ids = new int[by];
            var scores = new int[by];
            HandleUserNativeCall(user.ReadLock, () => Native.IEngine_FindUserInSelection(user, selection.Length, selection, ids, scores));
            return new SearchResult(ids, scores);
        }

        /// <summary>
        /// Match users by given query.
        /// </summary>
        /// <param name="user">User to match.</param>
        /// <param name="query">Query.</param>
        /// <returns><see cref="SearchResult"/></returns>
        public SearchResult FindUserByQuery(User user, string query)
        {
            var by = GetParameter(ConnectionParameter.CfgBestCandidatesCount); var ids = new int[by];
            var scores = new int[by];
            HandleUserNativeCall(user.ReadLock, () => Native.IEngine_FindUserByQuery(user, query.ToNullTerminatedBytes(), ids, scores));
            return new SearchResult(ids, scores);
        }

        /// <summary>
        /// Match given in-memory templates with given user.
        /// </summary>
        /// <param name="user">User to match.</param>
        /// <param name="templates">Fingerprints templates.</param>
        /// <returns><see cref="SearchResult"/></returns>
        public SearchResult FindUserInMemory(User user, byte[][] templates)
        {
            var by = GetParameter(ConnectionParameter.CfgBestCandidatesCount);
            var ids = new int[by];
            var scores = new int[by];
            var pointers = new IntPtr[templates.Size()];
            var handles = new System.Runtime.InteropServices.GCHandle[templates.Size()];
            try
            {
                for (var i = 0; i < templates.Size(); i++)
                {
                    handles[i] = System.Runtime.InteropServices.GCHandle.Alloc(templates[i], System.Runtime.InteropServices.GCHandleType.Pinned);
                    pointers[i] = handles[i].AddrOfPinnedObject();
                }
                HandleUserNativeCall(user.ReadLock, () => Native.IEngine_FindUserInMemory(user, pointers.Length, pointers, ids, scores));
            }
            finally
            {
                foreach (var handle in handles)
                    if (handle.IsAllocated)
                        handle.Free();
            }

            return new SearchResult(ids, scores, -1);
        }

        /// <summary>
        /// Match fingerprints on all indexes for given users. 
        /// </summary>
        /// <param name="user1">User containing fingerprint.</param>
        /// <param name="user2">Another user containing fingerprint.</param>
        /// <returns>The highest score of all match possibilities.</returns>
        public MatchResult MatchUsersEx(User user1, User user2)
        {
            var score = 0;
            var matchingFingersCount = 0;
            HandleMultiUserNativeCall(user1.ReadLock, user2.ReadLock, () => Native.IEngine_MatchUsersEx(user1, user2, out score, out matchingFingersCount));
            return new MatchResult(0, score, -1, matchingFingersCount);
        }

        /// <summary>
        /// Match all fingers of given user with user in database by ID value. 
        /// </summary>
        /// <param name="user">User containing fingerprint.</param>
        /// <param name="id">ID value.</param>
        /// <returns>The highest score of all match possibilities.</returns>
        public MatchResult MatchUserEx(User user, int id)
        {
            var score = 0;
            var matchingFingersCount = 0;
            HandleUserNativeCall(user.ReadLock, () => Native.IEngine_MatchUserEx(user, id, out score, out matchingFingersCount));
            return new MatchResult(id, score, -1, matchingFingersCount);
        }

        /// <summary>
        /// Match user templates.
        /// </summary>
        /// <remarks>
        /// Match for multiple modalitites. First user object from enrolment is matched with second user object from verification (obtained eg from EnrolOnly call).
        /// G = Face, I = Iris, L = Left, R = Right, T = Thumb, I = Index, M = Middle, R = Ring, L = Little
        /// </remarks>
        /// <param name="user1">User containing fingerprint.</param>
        /// <param name="user2">User containing fingerprint.</param>
        /// <param name="modalities">Modalities</param>
        /// <returns>Match score.</returns>
        public int MatchUsersModalities(User user1, User user2, MatchingModality modalities)
        {
            var score = 0;
            HandleMultiUserNativeCall(user1.ReadLock, user2.ReadLock, () => Native.IEngine_MatchUsersModalities(user1, user2, (int)modalities, out score));
            return score;
        }

        /// <summary>
        /// Match fingerprints on given indexes for given users. 
        /// </summary>
        /// <param name="user1">User containing fingerprint.</param>
        /// <param name="fingerprintIndex">Fingerprint index for first user.</param>
        /// <param name="user2">Second user containing fingerprint.</param>
        /// <param name="fingerprintIndex2">Fingerprint index for second user.</param>
        /// <returns>Match score.</returns>
        public MatchResult MatchFingerprints(User user1, int fingerprintIndex, User user2, int fingerprintIndex2)
        {
            var score = 0;
            HandleMultiUserNativeCall(user1.ReadLock, user2.ReadLock, () => Native.IEngine_MatchFingerprints(user1, fingerprintIndex, user2, fingerprintIndex2, out score));
            return new MatchResult(0, score, -1, -1);
        }

        public MatchResultEx MatchFingerprintsEx(User user, int index, User user2, int index2)
        {
            var dx = 0;
            var dy = 0;
            byte dAngle = 0;
            var score = 0;
            var associationCount = 0;

            HandleMultiUserNativeCall(user.ReadLock, user2.ReadLock,
                () => Native.IEngine_MatchFingerprintsEx(user, index, user2, index2, out score, out dx, out dy, out dAngle, out associationCount, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero));

            using (var assocProbeMinutiaeBuffer = new BufferWrapper(associationCount * 2))
            using (var assocGalleryMinutiaeBuffer = new BufferWrapper(associationCount * 2))
            using (var assocQuality = new BufferWrapper(associationCount))
            {
                HandleMultiUserNativeCall(user.ReadLock, user2.ReadLock,
                () => Native.IEngine_MatchFingerprintsEx(user, index, user2, index2, out score, out dx, out dy, out dAngle, out associationCount,
                        assocProbeMinutiaeBuffer.Buffer, assocGalleryMinutiaeBuffer.Buffer, assocQuality.Buffer));

                var assocProbeMinutiae = new int[associationCount];
                var assocGalleryMinutiae = new int[associationCount];

                for (int i = 0; i < assocProbeMinutiae.Length; i++)
                {
                    assocProbeMinutiae[i] = BitConverter.ToInt16(assocProbeMinutiaeBuffer.Data.Skip(i * 2).ToArray(), 0);
                    assocGalleryMinutiae[i] = BitConverter.ToInt16(assocGalleryMinutiaeBuffer.Data.Skip(i * 2).ToArray(), 0);
                }

                return new MatchResultEx(0, score, -1, -1, dx, dy, dAngle, associationCount, assocProbeMinutiae, assocGalleryMinutiae, assocQuality.Data);
            }
        }

        public MatchResult MatchFingerprintsTransformation(User user, int index, User user2, int index2)
        {
            var dx = 0;
            var dy = 0;
            byte dAngle = 0;
            var score = 0;

            HandleMultiUserNativeCall(user.ReadLock, user2.ReadLock, () => Native
                .IEngine_MatchFingerprints_transformation(user, index, user2, index2, out score, out dx, out dy, out dAngle));
            return new MatchResult(0, score, -1, -1, dx, dy, dAngle);
        }

        /// <summary>
        /// Match fingerprint on given index for given user and user id in database.
        /// </summary>
        /// <param name="user">User containing fingerprint.</param>
        /// <param name="fingerprintIndex">Fingerprint index.</param>
        /// <param name="userID">Database user ID.</param>
        /// <returns>Match score.</returns>
        public MatchResult MatchFingerprint(User user, int fingerprintIndex, int userID)
        {
            var score = 0;
            var bestIndex = 0;
            HandleUserNativeCall(user.ReadLock, () => Native.IEngine_MatchFingerprint(user, fingerprintIndex, userID, out bestIndex, out score));
            return new MatchResult(userID, score, bestIndex);
        }

        /// <summary>
        /// Match iris on given index for given user and user id in database.
        /// </summary>
        /// <param name="user">User containing iris.</param>
        /// <param name="index">Iris index.</param>
        /// <param name="uid">Database user ID.</param>
        /// <returns>Match score.</returns>
        public MatchResult MatchIris(User user, int index, int uid)
        {
            var bestIndex = 0;
            var score = 0;
            HandleUserNativeCall(user.ReadLock, () => Native.IEngine_MatchIris(user, index, uid, out bestIndex, out score));
            return new MatchResult(uid, score, bestIndex);
        }

        /// <summary>
        /// Match irises on given indexes for given users. 
        /// </summary>
        /// <param name="user">User containing iris.</param>
        /// <param name="index">Iris index.</param>
        /// <param name="user2">Second user.</param>
        /// <param name="index2">Iris index for second user.</param>
        /// <returns>Match score.</returns>
        public int MatchIrises(User user, int index, User user2, int index2)
        {
            var score = 0;
            HandleMultiUserNativeCall(user.ReadLock, user2.ReadLock, () => Native.IEngine_MatchIrises(user, index, user2, index2, out score));
            return score;
        }

        /// <summary>
        /// Match face on given face template index for given user and user id in database.
        /// </summary>
        /// <param name="user">User containing face template.</param>
        /// <param name="faceTemplateindex">Face template index.</param>
        /// <param name="userId">Database user ID.</param>
        /// <returns>Match score.</returns>
        public MatchResult MatchFace(User user, int faceTemplateindex, int userId)
        {
            var bestIndex = 0;
            var score = 0;
            HandleUserNativeCall(user.ReadLock, () => Native.IEngine_MatchFace(user, faceTemplateindex, userId, out bestIndex, out score));
            return new MatchResult(userId, score, bestIndex);
        }

        /// <summary>
        /// Match face templates on given face template indexes for given users. 
        /// </summary>
        /// <param name="user">User containing face template.</param>
        /// <param name="faceTemplateindex">Face template index.</param>
        /// <param name="user2">Second user.</param>
        /// <param name="faceTemplateindex2">Face template index for second user.</param>
        /// <returns>Match score.</returns>
        public int MatchFaces(User user, int faceTemplateindex, User user2, int faceTemplateindex2)
        {
            var score = 0;
            HandleMultiUserNativeCall(user.ReadLock, user2.ReadLock, () => Native.IEngine_MatchFaces(user, faceTemplateindex, user2, faceTemplateindex2, out score));
            return score;
        }

        internal BaseConnection()
        {
            ConnectionPtr = IntPtr.Zero;
        }

        /// <summary>
        /// Connects to the database.
        /// </summary>
        /// <param name="connectionString">Connection string. </param> 
        public void Connect(string connectionString)
        {
            HandleNativeCall(() => Native.IEngine_Connect(connectionString.ToNullTerminatedBytes()));
        }


        /// <summary>
        /// Selects connection to make it default.
        /// </summary>
        public virtual void Select()
        {
            if (ThisThreadConnection != this)
            {
                IEngineException.Check<ExceptionInitializer>(Native.IEngine_SelectConnection(ConnectionPtr));
                ThisThreadConnection = this;
            }
        }

        internal void HandleNativeCall(Func<int> nativeFunc)
        {
            try
            {
                Select();

                var result = nativeFunc();
                if (result != 0)
                    IEngineException.Check<ExceptionInitializer>(result);
            }
            catch (IEngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new IEngineConnectorException("Internal native call error : " + e.Message);
            }
        }

        internal void HandleUserNativeCall(ILockable userLock, Func<int> nativeFunc)
        {
            using (userLock.AcquireLock())
            {
                HandleNativeCall(nativeFunc);
            }
        }

        internal T HandleUserMultiCall<T>(ILockable userLock, Func<T> wrappedNativeFunc)
        {
            using (userLock.AcquireLock())
            {
                return wrappedNativeFunc();
            }
        }


        internal void HandleMultiUserNativeCall(ILockable locking1, ILockable locking2, Func<int> nativeFunc)
        {
            try
            {
                if (locking1.GetHashCode() < locking2.GetHashCode())
                {
                    locking1.AcquireLock();
                    locking2.AcquireLock();
                }
                else
                {
                    locking2.AcquireLock();
                    locking1.AcquireLock();
                }

                Select();
                HandleNativeCall(nativeFunc);
            }
            catch (IEngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new IEngineConnectorException("Multi lock error :" + e.Message);
            }
            finally
            {
                locking1.ReleaseLock();
                locking2.ReleaseLock();
            }
        }

        internal static IntPtr HandlePtrNativeCall(Func<IntPtr> nativeFunc, string message)
        {
            var ptr = nativeFunc();
            if (ptr == IntPtr.Zero)
                throw new IEngineConnectorException(message);

            return ptr;
        }

        /// <summary>
        /// Get live memory usage.
        /// </summary>
        /// <returns>Used amount of memory in kilobytes </returns>
        public int GetMemoryUsage()
        {
            var usage = 0;
            HandleNativeCall(() => Native.IEngine_GetMemoryUsage(out usage));
            return usage;
        }

        /// <summary>
        /// Sets parameter value.
        /// </summary>
        /// <remarks>
        /// More information is available in IEngine.h header file.
        /// </remarks>
        /// <param name="parameter">Parameter.</param>
        /// <param name="paramValue">Value.</param>
        /// <example>
        /// <code>iEngine_setParameter( connection1, IENGINE_CFG_BEST_CANDIDATES_THRESHOLD, 300)</code>
        /// </example>
        public void SetParameter(ConnectionParameter parameter, int paramValue)
        {
            lock (_parameterLock)
            {
                HandleNativeCall(() => Native.IEngine_SetParameter((IENGINE_CONFIG)parameter, paramValue));
            }
        }

        /// <summary>
        /// Gets parameter value. 
        /// </summary>
        /// <remarks>
        /// More information is available in IEngine.h header file.
        /// </remarks>
        /// <param name="parameter">Parameter.</param>
        /// <returns>Value.</returns>
        public int GetParameter(ConnectionParameter parameter)
        {
            lock (_parameterLock)
            {
                var paramValue = 0;
                HandleNativeCall(() => Native.IEngine_GetParameter((IENGINE_CONFIG)parameter, out paramValue));
                return paramValue;
            }
        }
    }
}
