// IDKit wrapper for .NET

using System;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Drawing;
using System.Runtime.InteropServices;

using Fenlaza.IDKit.Enums;
using Fenlaza.IDKit.Helpers;
using Fenlaza.IDKit.Locking;
using Fenlaza.IDKit.Structures;
using Fenlaza.IDKit.Extensions;
using Fenlaza.Sdk.Commons;
using Fenlaza.Sdk.Commons.Enums;
using Native = Fenlaza.IDKit.Native;


namespace Fenlaza.IDKit
{
    /// <summary>
    /// Class containing static methods to call libidkit API
    /// </summary>
    public static class IDKit
    {
        [Obsolete]
        internal const int MAX_MINUTIAE_COUNT = 4096;
        internal const int MAX_CRITICAL_POINT_COUNT = 16;
        public const int CRYPT_KEY_LENGTH = 32;

        private static BaseConnection _baseConnection;
        private static readonly object _baseConnectionLock = new object();


        public static int GetFingerprintPresence(byte[] image)
        {
            int fingerprintPresence = 0;
            HandleStaticNativeCall(() => Native.IEngine_GetFingerprintPresence(image, image.Size(), ref fingerprintPresence));
            return fingerprintPresence;
        }

        /// <summary>
        /// Returns fingerprint presence on scanner for GRAY image.
        /// </summary>
        /// <param name="image">raw GRAY image</param>
        /// <returns>fingerprint presence value</returns>
        public static int GetFingerprintPresence(Image image)
        {
            return GetFingerprintPresence(image.ToByteArray());
        }

        /// <summary>
        /// Returns fingerprint quality. value range (0 - 100)
        /// </summary>
        /// <param name="user">user handle</param>
        /// <param name="fingerprintIndex">index of fingerprint</param>
        /// <returns>quality</returns>
        public static int GetFingerprintQuality(User user, int fingerprintIndex)
        {
            int quality = 0;
            HandleStaticUserNativeCall(user.ReadLock, () => Native.IEngine_GetFingerprintQuality(user, fingerprintIndex, out quality));
            return quality;
        }

        /// <summary>
        /// Return array of critical points of fingerprint
        /// </summary>
        /// <param name="user">user handle</param>
        /// <param name="fingerprintIndex">index of fingerprint</param>
        /// <returns>CriticalPoint array</returns>
        public static CriticalPoint[] GetDeltasAndCores(User user, int fingerprintIndex)
        {
            int count = 0;
            CriticalPoint[] criticalPoints = new CriticalPoint[MAX_CRITICAL_POINT_COUNT];

            HandleStaticUserNativeCall(user.ReadLock, () => Native.IEngine_GetDeltasAndCores(user, fingerprintIndex, out count, criticalPoints));

            CriticalPoint[] ret = new CriticalPoint[count];

            for (int i = 0; i < count; i++)
            {
                ret[i] = criticalPoints[i];
            }

            return ret;
        }

        /// <summary>
        /// Gets the class of fingerprint image (Arch, Left loop, Right loop, Tendril, Whorl)
        /// </summary>
        /// <returns>fingerprint class</returns>
        public static FingerprintClass GetFingerprintClass(byte[] fingerprintImage)
        {
            int rfingerClass = 0;
            HandleStaticNativeCall(() => Native.IEngine_GetFingerprintClass(fingerprintImage, fingerprintImage.Size(), ref rfingerClass));
            return (FingerprintClass)rfingerClass;
        }

        /// <summary>
        /// Gets the class of fingerprint image (Arch, Left loop, Right loop, Tendril, Whorl)
        /// </summary>
        /// <returns>fingerprint class</returns>
        public static FingerprintClass GetFingerprintClass(Image fingerprintImage)
        {
            return GetFingerprintClass(fingerprintImage.ToByteArray());
        }

        /// <summary>
        /// Retrieves all minutiae points of fingerprint identified by Index in the User
        /// </summary>
        /// <param name="user">user handle</param>
        /// <param name="fingerprintIndex">index of fingerprint</param>
        /// <returns>Minutiae array</returns>
        public static Minutiae[] GetMinutiaePoints(User user, int fingerprintIndex)
        {
            int count = MAX_MINUTIAE_COUNT;
            Minutiae[] minutiae = new Minutiae[count];

            HandleStaticUserNativeCall(user.ReadLock, () => Native.IEngine_GetMinutiaePoints(user, fingerprintIndex, out count, minutiae));
            return minutiae.Take(count).ToArray();
        }

        /// <summary>
        /// Lists minutiae data of fingerprint specified by index in the User
        /// </summary>
        /// <param name="user">IDKIT user struct</param>
        /// <param name="fingerprintIndex">index of fingerprint</param>
        /// <param name="format">image format</param>
        /// <returns>minutiae image data</returns>
        public static byte[] GetMinutiaeImage(User user, int fingerprintIndex, ImageFormat format)
        {
            return HandleStaticUserMultiCall(user.ReadLock, () =>
            {
                int length = 0;

                HandleStaticNativeCall(() => Native.IEngine_GetMinutiaeImage(user, fingerprintIndex, format, IntPtr.Zero, ref length));
                using (BufferWrapper imageBuffer = new BufferWrapper(length))
                {
                    HandleStaticNativeCall(() => Native.IEngine_GetMinutiaeImage(user, fingerprintIndex, format, imageBuffer.Buffer, ref length));
                    return imageBuffer.Data;
                }
            });
        }

        /// <summary>
        /// Saves minutiae data of fingerprint with specified user and index to file. Fails if file specified by filename already exists.
        /// </summary>
        /// <param name="user">IDKIT user struct</param>
        /// <param name="index">index of fingerprint</param>
        /// <param name="format">image format</param>
        /// <param name="fileName">output filename</param>
        public static void SaveMinutiaeImage(User user, int index, ImageFormat format, string fileName)
        {
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_SaveMinutiaeImage(user, index, format, fileName.ToNullTerminatedBytes()));
        }

        /// <summary>
        /// Converts raw fingerprint image data into fingerprint template,
        /// and add it to User.
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="fingerPos">finger position</param>
        /// <param name="imageBytes">image bytes</param>
        public static void AddFingerprint(User user, FingerPosition fingerPos, byte[] imageBytes)
        {
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_AddFingerprint(user, fingerPos, imageBytes, imageBytes.Size()));
        }

        /// <summary>
        /// Converts raw fingerprint image data into fingerprint template,
        /// and add it to User.
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="fingerPos">finger position</param>
        /// <param name="image">image as .NET object</param>
        public static void AddFingerprint(User user, FingerPosition fingerPos, Image image)
        {
            AddFingerprint(user, fingerPos, image.ToByteArray());
        }

        /// <summary>
        /// Converts raw fingerprint image data into fingerprint template,
        /// and add it to User.
        /// </summary>
        /// <param name="user">IDKIT user struct</param>
        /// <param name="fingerPos">finger position</param>
        /// <param name="rawImageBytes">raw grayscale image as a byte array</param>
        /// <param name="width">image width</param>
        /// <param name="height">image height</param>
        public static void AddFingerprintRAW(User user, FingerPosition fingerPos, byte[] rawImageBytes, int width, int height)
        {
            ExceptionHelper.CheckRawInput(rawImageBytes, width, height, BytesPerPixel.One);
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_AddFingerprintRAW(user, fingerPos, rawImageBytes, width, height));
        }

        /// <summary>
        /// Copy fingerprint from one user to another with specified indexes
        /// </summary>
        /// <param name="user">user to add fingerprint to</param>
        /// <param name="fromUser">user from which to copy fingerprint</param>
        /// <param name="fromIndex">index of fingerprint to be copied</param>
        /// <param name="withImage">indicates whether to copy image as well</param>
        public static void AddFingerprintFromUser(User user, User fromUser, int fromIndex, bool withImage)
        {
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_AddFingerprintFromUser(user, fromUser, fromIndex, withImage));
        }

        /// <summary>
        /// Adds fingerprint from file to user. This function loads ISO fingerprint record and
        /// adds fingerprint template extracted from fingerprint record to the specified User.
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="fingerPos">finger position</param>
        /// <param name="fileName">filename of ISO fingerprint record file</param>
        public static void AddFingerprintFromFile(User user, FingerPosition fingerPos, string fileName)
        {
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_AddFingerprintFromFile(user, fingerPos, fileName.ToNullTerminatedBytes()));
        }

        /// <summary>
        /// Sets fingerprint with specified index from a file in User.
        /// Index == -1 means adding new fingerprint, Index == 0 and least the same as 'Count'
        /// is replacing fingerprint on given position (0based index).
        /// Position is optional parameter. If position is equal to FP_POSITION_UNKNOWN, current
        /// finger position in User is left unchanged. If position is any other valid position,
        /// finger position in User is also changed.
        /// Filename indicates the ISO fingerprint record file which will be loaded and whose
        /// fingerprint template will be extracted.
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="fingerprintIndex">index of fingerprint</param>
        /// <param name="fingerPosition">finger position</param>
        /// <param name="filename">ISO fingerprint record file</param>
        public static void SetFingerprintFromFile(User user, int fingerprintIndex, FingerPosition fingerPosition, string filename)
        {
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_SetFingerprintFromFile(user, fingerprintIndex, fingerPosition, filename.ToNullTerminatedBytes()));
        }

        /// <summary>
        /// Removes fingerprint with given index from User.
        /// Fingerprint with indexes higher than given one get down-shifted.
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="fingerIndex">fingerprint index</param>
        public static void RemoveFingerprint(User user, int fingerIndex)
        {
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_RemoveFingerprint(user, fingerIndex));
        }

        /// <summary>
        /// Creates the User struct
        /// </summary>
        /// <returns>pointer to TUser structure</returns>
        public static User InitUser()
        {
            return new User();
        }

        /// <summary>
        /// Copy all data from source User into destination User.
        /// </summary>
        /// <param name="srcUser">handle to source User structure</param>
        /// <param name="dstUser">handle to destination User structure</param>
        /// <param name="withImages">indicate whether to copy all user tag fields as well, apart from fingerprints and faces</param>
        public static void CopyUser(User srcUser, User dstUser, bool withImages)
        {
            using (srcUser.WriteLock.AcquireLock())
            {
                HandleStaticUserNativeCall(dstUser.WriteLock, () => Native.IEngine_CopyUser(srcUser, dstUser, withImages));
            }
        }

        /// <summary>
        /// Remove all fingerprints and faces from the User
        /// </summary>
        /// <param name="user">user handle</param>
        public static void ClearUser(User user)
        {
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_ClearUser(user));
        }

        /// <summary>
        /// Destroys and deallocates memory for User structure
        /// </summary>
        /// <param name="user">handle to User structure</param>
        public static void FreeUser(User user)
        {
            HandleStaticUserNativeCall(user.WriteLock, () =>
            {
                var result = Native.IEngine_FreeUser(user);
                if (result == 0)
                {
                    user.ClearPointer();
                }

                return result;
            });
        }

        public static BaseConnection GetDefaultConnection()
        {
            lock (_baseConnectionLock)
            {
                if (_baseConnection == null)
                {
                    _baseConnection = new BaseConnection();
                }

                return _baseConnection;
            }
        }

        #region Static Native call helpers

        /// <summary>
        /// Handles static native calls that can throw exceptions and return value 
        /// </summary>
        /// <typeparam name="T">Generic value class</typeparam>
        /// <param name="userLock">locking strategy which is to be used for union of native calls</param>
        /// <param name="wrappedNativeFunc">wrapper of multiple native calls that should be executed within single user lock</param>
        /// <returns></returns>
        internal static T HandleStaticUserMultiCall<T>(ILockable userLock, Func<T> wrappedNativeFunc)
        {
            using (userLock.AcquireLock())
            {
                return wrappedNativeFunc();
            }
        }

        /// <summary>
        /// Handles static native call that only returns status/error code where 0 indicates success and any other value is error
        /// </summary>
        /// <param name="nativeFunc">native method call wrapped into C# function without any arguments</param>
        internal static void HandleStaticNativeCall(Func<int> nativeFunc)
        {
            IEngineException.Check<ExceptionInitializer>(nativeFunc());
        }

        /// <summary>
        /// Handles native call with single pointer return value
        /// where zero / NULL indicates error
        /// </summary>
        /// <param name="nativeFunc">native method call wrapped into C# Func without any arguments</param>
        /// <param name="message">error message to be used with IEngineConnectorException (in case of native pointer result)</param>
        /// <returns></returns>
        internal static IntPtr HandleStaticNativeCall(Func<IntPtr> nativeFunc, string message)
        {
            IntPtr result = nativeFunc();
            if (result == IntPtr.Zero)
            {
                throw new IEngineConnectorException(message);
            }

            return result;
        }

        /// <summary>
        /// Wraps native call that do not return any value
        /// </summary>
        /// <param name="userLock">lock of the user instance - wrapped User struct</param>
        /// <param name="nativeFunc">function taking no values and returning integer value</param>
        internal static void HandleStaticUserNativeCall(ILockable userLock, Func<int> nativeFunc)
        {
            using (userLock.AcquireLock())
            {
                HandleStaticNativeCall(nativeFunc);
            }
        }

        #endregion


        /// <summary>
        /// Converts raw face image data into face template, and add it to User.
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="faceImage">raw face image</param>
        /// <param name="minFaceSize">minimal width of face in pixels. If equals to zero it is disabled.</param>
        /// <param name="maxFaceSize">maximal width of face in pixels. If equals to zero it is disabled.</param>
        public static void AddFace(User user, byte[] faceImage, int minFaceSize = 0, int maxFaceSize = 0)
        {
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_AddFace(user, faceImage, faceImage.Size(), minFaceSize, maxFaceSize));
        }

        /// <summary>
        /// Converts raw face image data into face template, and add it to User.
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="faceImage">Image</param>
        /// <param name="minFaceSize">minimal width of face in pixels. If equals to zero it is disabled.</param>
        /// <param name="maxFaceSize">maximal width of face in pixels. If equals to zero it is disabled.</param>
        public static void AddFace(User user, Image faceImage, int minFaceSize = 0, int maxFaceSize = 0)
        {
            AddFace(user, faceImage.ToByteArray(), minFaceSize, maxFaceSize);
        }

        /// <summary>
        /// Converts raw image, that is in uncompressed data format, into face template,
        /// and add it to User.
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="rawImage">raw image data bytes</param>
        /// <param name="width">image width</param>
        /// <param name="height">image height</param>
        /// <param name="minFaceSize">minimal width of face in pixels. If equals to zero it is disabled.</param>
        /// <param name="maxFaceSize">maximal width of face in pixels. If equals to zero it is disabled.</param>
        public static void AddFaceRAW(User user, byte[] rawImage, int width, int height, int minFaceSize = 0, int maxFaceSize = 0)
        {
            ExceptionHelper.CheckRawInput(rawImage, width, height, BytesPerPixel.Three);
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_AddFaceRAW(user, rawImage, width, height, minFaceSize, maxFaceSize));
        }

        /// <summary>
        /// Converts raw face image data into face template, and add it to User.
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="faceImage">raw face image</param>
        /// <param name="minFaceSize">minimal width of face in percent relative to image width. If equals to zero it is disabled.</param>
        /// <param name="maxFaceSize">maximal width of face in percent relative to image width. If equals to zero it is disabled.</param>
        public static void AddFace(User user, byte[] faceImage, double minFaceSize, double maxFaceSize)
        {
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_AddFaceRelative(user, faceImage, faceImage.Size(), (float)minFaceSize, (float)maxFaceSize));
        }

        /// <summary>
        /// Converts raw face image data into face template, and add it to User.
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="faceImage">JPEG, PNG, BMP or J2000 image as .NET object</param>
        /// <param name="minFaceSize">minimal width of face in percent relative to image width. If equals to zero it is disabled.</param>
        /// <param name="maxFaceSize">maximal width of face in percent relative to image width. If equals to zero it is disabled.</param>
        public static void AddFace(User user, Image faceImage, double minFaceSize, double maxFaceSize)
        {
            AddFace(user, faceImage.ToByteArray(), minFaceSize, maxFaceSize);
        }

        /// <summary>
        /// Converts raw image, that is in uncompressed data format, into face template,
        /// and add it to User.
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="rawImage">raw not compressed image</param>
        /// <param name="minFaceSize">minimal width of face in percent relative to image width. If equals to zero it is disabled.</param>
        /// <param name="maxFaceSize">maximal width of face in percent relative to image width. If equals to zero it is disabled.</param>
        public static void AddFaceRAW(User user, byte[] rawImage, int width, int height, double minFaceSize, double maxFaceSize)
        {
            ExceptionHelper.CheckRawInput(rawImage, width, height, BytesPerPixel.Three);
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_AddFaceRAWRelative(user, rawImage, width, height, (float)minFaceSize, (float)maxFaceSize));
        }

        /// <summary>
        /// Converts raw face image data that is in a file into face template, and add it to User.
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="filename">filename of a file containing face image</param>
        /// <param name="minFaceSize">minimal width of face in percent relative to image width. If equals to zero it is disabled.</param>
        /// <param name="maxFaceSize">maximal width of face in percent relative to image width. If equals to zero it is disabled.</param>
        public static void AddFaceFromFile(User user, string filename, double minFaceSize, double maxFaceSize)
        {
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_AddFaceFromFileRelative(user, filename.ToNullTerminatedBytes(), (float)minFaceSize, (float)maxFaceSize));
        }

        /// <summary>
        /// Converts raw face image data that is in a file into face template, and add it to User.
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="filename">filename of a file containing face image</param>
        /// <param name="minFaceSize">minimal width of face in pixels. If equals to zero it is disabled.</param>
        /// <param name="maxFaceSize">maximal width of face in pixels. If equals to zero it is disabled.</param>
        public static void AddFaceFromFile(User user, string filename, int minFaceSize = 0, int maxFaceSize = 0)
        {
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_AddFaceFromFile(user, filename.ToNullTerminatedBytes(), minFaceSize, maxFaceSize));
        }

        /// <summary>
        /// Adds a face template in byte array format to User.
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="templateData">Face template in byte array format</param>
        public static void AddFaceTemplate(User user, byte[] templateData)
        {
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_AddFaceTemplate(user, templateData, templateData.Size()));
        }

        /// <summary>
        /// Sets face with specified index from a file in User.
        /// Index == -1 means adding new face, Index == 0 and least the same as 'Count'
        /// is replacing face on given position (0based index).
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="faceIndex">face index in User that should be updated</param>
        /// <param name="faceImage">JPEG, PNG, BMP or J2000 image</param>
        /// <param name="minFaceSize">minimal width of face in pixels. If equals to zero it is disabled.</param>
        /// <param name="maxFaceSize">maximal width of face in pixels. If equals to zero it is disabled.</param>
        public static void SetFace(User user, int faceIndex, byte[] faceImage, int minFaceSize = 0, int maxFaceSize = 0)
        {
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_SetFace(user, faceIndex, faceImage, faceImage.Size(), minFaceSize, maxFaceSize));
        }

        /// <summary>
        /// Sets face with specified index from a file in User.
        /// Index == -1 means adding new face, Index == 0 and least the same as 'Count'
        /// is replacing face on given position (0based index).
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="faceIndex">face index in User that should be updated</param>
        /// <param name="faceImage">JPEG, PNG, BMP or J2000 image as .NET object</param>
        /// <param name="minFaceSize">minimal width of face in pixels. If equals to zero it is disabled.</param>
        /// <param name="maxFaceSize">maximal width of face in pixels. If equals to zero it is disabled.</param>
        public static void SetFace(User user, int faceIndex, Image faceImage, int minFaceSize = 0, int maxFaceSize = 0)
        {
            SetFace(user, faceIndex, faceImage.ToByteArray(), minFaceSize, maxFaceSize);
        }

        /// <summary>
        /// Sets face with specified index from a file in User.
        /// Index == -1 means adding new face, Index == 0 and least the same as 'Count'
        /// is replacing face on given position (0based index).
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="faceIndex">face index in User that should be updated</param>
        /// <param name="faceImage">JPEG, PNG, BMP or J2000 image</param>
        /// <param name="minFaceSize">minimal width of face in percent relative to image width. If equals to zero it is disabled.</param>
        /// <param name="maxFaceSize">maximal width of face in percent relative to image width. If equals to zero it is disabled.</param>
        public static void SetFace(User user, int faceIndex, byte[] faceImage, double minFaceSize, double maxFaceSize)
        {
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_SetFaceRelative(user, faceIndex, faceImage, faceImage.Size(), (float)minFaceSize, (float)maxFaceSize));
        }

        /// <summary>
        /// Sets face with specified index from a file in User.
        /// Index == -1 means adding new face, Index == 0 and least the same as 'Count'
        /// is replacing face on given position (0based index).
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="faceIndex">face index in User that should be updated</param>
        /// <param name="faceImage">JPEG, PNG, BMP or J2000 image as .NET object</param>
        /// <param name="minFaceSize">minimal width of face in percent relative to image width. If equals to zero it is disabled.</param>
        /// <param name="maxFaceSize">maximal width of face in percent relative to image width. If equals to zero it is disabled.</param>
        public static void SetFace(User user, int faceIndex, Image faceImage, double minFaceSize, double maxFaceSize)
        {
            SetFace(user, faceIndex, faceImage.ToByteArray(), minFaceSize, maxFaceSize);
        }

        /// <summary>
        /// Sets face with specified index from a file in User.
        /// Index == -1 means adding new face, Index == 0 and least the same as 'Count'
        /// is replacing face on given position (0based index).
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="faceIndex">face index in User that should be updated</param>
        /// <param name="rawImage">raw not compressed RGB image</param>
        /// <param name="minFaceSize">minimal width of face in percent relative to image width. If equals to zero it is disabled.</param>
        /// <param name="maxFaceSize">maximal width of face in percent relative to image width. If equals to zero it is disabled.</param>
        public static void SetFaceRAW(User user, int faceIndex, byte[] rawImage, int width, int height, double minFaceSize, double maxFaceSize)
        {
            ExceptionHelper.CheckRawInput(rawImage, width, height, BytesPerPixel.Three);
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_SetFaceRAWRelative(user, faceIndex, rawImage, width, height, (float)minFaceSize, (float)maxFaceSize));
        }

        /// <summary>
        /// Sets face with specified index from a file in User.
        /// Index == -1 means adding new face, Index == 0 and least the same as 'Count'
        /// is replacing face on given position (0based index).
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="faceIndex">face index in User that should be updated</param>
        /// <param name="rawImage">raw not compressed RGB image</param>
        /// <param name="minFaceSize">minimal width of face in pixels. If equals to zero it is disabled.</param>
        /// <param name="maxFaceSize">maximal width of face in pixels. If equals to zero it is disabled.</param>
        public static void SetFaceRAW(User user, int faceIndex, byte[] rawImage, int width, int height, int minFaceSize = 0, int maxFaceSize = 0)
        {
            ExceptionHelper.CheckRawInput(rawImage, width, height, BytesPerPixel.Three);
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_SetFaceRAW(user, faceIndex, rawImage, width, height, minFaceSize, maxFaceSize));
        }

        /// <summary>
        /// Sets a face template in byte array format to User.
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="faceIndex">face index in User that should be updated</param>
        /// <param name="templateData">Face template in byte array format</param>
        public static void SetFaceTemplate(User user, int faceIndex, byte[] templateData)
        {
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_SetFaceTemplate(user, faceIndex, templateData, templateData.Size()));
        }

        /// <summary>
        /// Retrieves a face template from User in byte array format.
        /// </summary>
        /// <param name="user">pointer to TUser struct, from which the template will be retrieved</param>
        /// <param name="faceIndex">index of face to be retrieved</param>
        public static byte[] GetFaceTemplate(User user, int faceIndex)
        {
            return HandleStaticUserMultiCall(user.ReadLock, () =>
            {
                int length = 0;

                HandleStaticNativeCall(() => Native.IEngine_GetFaceTemplate(user, faceIndex, null, ref length));
                byte[] templateData = new byte[length];
                HandleStaticNativeCall(() => Native.IEngine_GetFaceTemplate(user, faceIndex, templateData, ref length));
                return templateData;
            });
        }

        /// <summary>
        /// Returns a number of faces in User.
        /// </summary>
        /// <param name="user">pointer to TUser struct, from which the count will be retrieved</param>
        /// <returns>number of faces in User</returns>
        public static int GetFaceCount(User user)
        {
            int count = 0;
            HandleStaticUserNativeCall(user.ReadLock, () => Native.IEngine_GetFaceCount(user, out count));
            return count;
        }

        /// <summary>
        /// Removes face from a User.
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="faceIndex">index of face to be removed</param>
        public static void RemoveFace(User user, int faceIndex)
        {
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_RemoveFace(user, faceIndex));
        }

        /// <summary>
        /// Retrieves a face quality from User.
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="faceIndex">index of face to be retrieved</param>
        /// <returns>face quality</returns>
        public static int GetFaceQuality(User user, int faceIndex)
        {
            int quality = 0;
            HandleStaticUserNativeCall(user.ReadLock, () => Native.IEngine_GetFaceQuality(user, faceIndex, out quality));
            return quality;
        }

        /// <summary>
        /// Converts image of one format to another
        /// </summary>
        /// <param name="image">original image</param>
        /// <param name="format">required image format</param>
        /// <returns>resulting image buffer</returns>
        public static byte[] ConvertImage(byte[] image, ImageFormat format)
        {
            using (BufferWrapper imageBuffer = new BufferWrapper(image))
            {
                int length = 0;

                HandleStaticNativeCall(() => Native.IEngine_ConvertImage(imageBuffer.Buffer, image.Size(), format, IntPtr.Zero, ref length));
                using (BufferWrapper outBuffer = new BufferWrapper(length))
                {
                    HandleStaticNativeCall(() => Native.IEngine_ConvertImage(imageBuffer.Buffer, image.Size(), format, outBuffer.Buffer, ref length));
                    return outBuffer.Data;
                }
            }
        }

        /// <summary>
        /// Converts image of one format to another
        /// </summary>
        /// <param name="image">original image as .NET object</param>
        /// <param name="format">required image format</param>
        /// <returns>resulting image buffer</returns>
        public static byte[] ConvertImage(Image image, ImageFormat format)
        {
            return ConvertImage(image.ToByteArray(), format);
        }

        /// <summary>
        /// Converts RAW binarized fingerprint image to BMP.
        /// Returns bitmap image with 8 significant bits and polarity as black on white.
        /// </summary>
        /// <param name="raw">binarized RAW image</param>
        /// <param name="width">binarized RAW image width</param>
        /// <param name="height">binarized RAW image height</param>
        /// <returns>bitmap image</returns>
        public static byte[] ConvertRawImage2Bmp(byte[] raw, int width, int height)
        {
            ExceptionHelper.CheckRawInput(raw, width, height, BytesPerPixel.One);

            using (BufferWrapper inBuffer = new BufferWrapper(raw))
            {
                int length = 0;

                HandleStaticNativeCall(() => Native.IEngine_ConvertRawImage2Bmp(inBuffer.Buffer, width, height, IntPtr.Zero, ref length));
                using (BufferWrapper outBuffer = new BufferWrapper(length))
                {
                    HandleStaticNativeCall(() => Native.IEngine_ConvertRawImage2Bmp(inBuffer.Buffer, width, height, outBuffer.Buffer, ref length));
                    return outBuffer.Data;
                }
            }
        }

        /// <summary>
        /// Converts BMP image to raw image.
        /// </summary>
        /// <param name="image">bitmap image</param>
        /// <returns>RAW image</returns>
        public static RawImage ConvertBmp2RawImage(byte[] image)
        {
            using (BufferWrapper inBuffer = new BufferWrapper(image))
            {
                int width = 0;
                int height = 0;

                HandleStaticNativeCall(() => Native.IEngine_ConvertBmp2RawImage(inBuffer.Buffer, inBuffer.Size, IntPtr.Zero, out width, out height));
                using (BufferWrapper outBuffer = new BufferWrapper(width * height))
                {
                    HandleStaticNativeCall(() => Native.IEngine_ConvertBmp2RawImage(inBuffer.Buffer, inBuffer.Size, outBuffer.Buffer, out width, out height));
                    return new RawImage(outBuffer.Data, width, height);
                }
            }
        }

        /// <summary>
        /// Rescales fingerprint image to 500 DPI
        /// </summary>
        /// <param name="image">original image</param>
        /// <returns>rescaled image</returns>
        public static RawImage RescaleImage(RawImage image)
        {
            using (BufferWrapper inBuffer = new BufferWrapper(image.ImageData))
            {
                int width = 0;
                int height = 0;
                int dpi = 0;

                if (0 < image.DpiX || 0 < image.DpiY)
                    dpi = (image.DpiX + image.DpiY) / 2;

                HandleStaticNativeCall(() => Native.IEngine_RescaleImage(
                    inBuffer.Buffer, image.Width, image.Height, dpi,
                    IntPtr.Zero, ref width, ref height));
                using (BufferWrapper outBuffer = new BufferWrapper(width * height))
                {
                    HandleStaticNativeCall(() => Native.IEngine_RescaleImage(
                        inBuffer.Buffer, image.Width, image.Height, dpi,
                        outBuffer.Buffer, ref width, ref height));

                    return new RawImage(outBuffer.Data, width, height, 500, 500);
                }
            }
        }

        /// <summary>
        /// Initializes del module (For working only in 1:1 fingerprint verification or iso converion)
        /// </summary>
        public static void InitModule()
        {
            HandleStaticNativeCall(Native.IEngine_InitModule);
        }

        /// <summary>
        /// Initializes connector thru connection string
        /// </summary>
        /// <param name="connectionString">connection string</param>
        public static void InitClient(string connectionString)
        {
            HandleStaticNativeCall(() => Native.IEngine_InitClient(connectionString.ToNullTerminatedBytes()));
        }

        /// <summary>
        /// Support for License File v2 (Deprecated !)
        /// Initializes connector thru license
        /// </summary>
        /// <param name="license">license file</param>
        public static void InitWithLicense(byte[] license)
        {
            HandleStaticNativeCall(() => Native.IEngine_InitWithLicense(license, license.Size()));
        }

        /// <summary>
        /// Support for License File v3
        /// Initializes connector thru license challenge
        /// </summary>
        /// <returns>license challenge</returns>
        public static byte[] InitWithChallenge()
        {
            int challenge_size = 0;
            HandleStaticNativeCall(() => Native.IEngine_InitWithChallenge(null, out challenge_size, null, 0));

            byte[] challenge = new byte[challenge_size];

            HandleStaticNativeCall(() => Native.IEngine_InitWithChallenge(challenge, out challenge_size, null, 0));
            return challenge;
        }

        /// <summary>
        /// Support for License File v3
        /// Initializes connector with license challenge signed by license server
        /// </summary>
        public static void InitWithChallenge(byte[] hmac_signature)
        {
            var challenge_size = 0;
            HandleStaticNativeCall(() => Native.IEngine_InitWithChallenge(null, out challenge_size, hmac_signature, hmac_signature.Size()));
        }

        /// <summary>
        /// Checks license status
        /// </summary>
        public static void CheckLicense()
        {
            HandleStaticNativeCall(Native.IEngine_CheckLicense);
        }

        /// <summary>
        /// Terminates IDKit module
        /// </summary>
        public static void TerminateModule()
        {
            HandleStaticNativeCall(Native.IEngine_TerminateModule);
        }

        /// <summary>
        /// Converts raw multiscale fingerprint image data into fingerprint template,
        /// and add it to User. The best match is added in case of more resolutions.
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="fingerPosition">finger position</param>
        /// <param name="fingerprintImage">fingerprint image</param>
        /// <param name="dpi1">first resolution to try</param>
        /// <param name="dpi2">second resolution to try</param>
        /// <param name="dpi3">next resolution to try</param>
        /// <param name="dpi4">another resolution to try</param>
        public static void AddMultiScaleFingerprint(User user, FingerPosition fingerPosition, byte[] fingerprintImage, int dpi1, int dpi2 = 0, int dpi3 = 0, int dpi4 = 0)
        {
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_AddMultiScaleFingerprint(user, fingerPosition, fingerprintImage, fingerprintImage.Size(), dpi1, dpi2, dpi3, dpi4));
        }

        /// <summary>
        /// Converts raw fingerprint image data into fingerprint template,
        /// and add it to User.
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="fingerPosition">finger position</param>
        /// <param name="fingerprintImage">fingerprint image</param>
        /// <param name="imageMask">index to fingerprint image with 255 as finger prints in given image</param>
        /// <param name="minutiaePoints">minutiae points of original fingerprint</param>
        public static void AddFingerprintWithMinutiaePoints(User user, FingerPosition fingerPosition, byte[] fingerprintImage, byte[] imageMask, Minutiae[] minutiaePoints)
        {
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_AddFingerprintWithMinutiaePoints(user, fingerPosition, fingerprintImage, fingerprintImage.Size(), imageMask, minutiaePoints, minutiaePoints.Size()));
        }

        /// <summary>
        /// Converts raw fingerprint image data into fingerprint template,
        /// and add it to User.
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="fingerPosition">finger position</param>
        /// <param name="rawImage">raw grayscale image as a byte array</param>
        /// <param name="width">image width</param>
        /// <param name="height">image height</param>
        /// <param name="imageMask">index to fingerprint image with 255 as finger prints in given image</param>
        /// <param name="minutiaePoints">minutiae points of original fingerprint</param>
        public static void AddFingerprintRAWWithMinutiaePoints(User user, FingerPosition fingerPosition, byte[] rawImage, int width, int height, byte[] imageMask, Minutiae[] minutiaePoints)
        {
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_AddFingerprintRAWWithMinutiaePoints(user, fingerPosition, rawImage, width, height, imageMask, minutiaePoints, minutiaePoints.Size()));
        }

        /// <summary>
        /// Extract fingerprint's skeletal and other intermediate images during fingerprint extraction.
        /// </summary>
        /// <param name="rawImage">raw grayscale fingerprint image</param>
        /// <returns>skeleton, filtered, binarized and block mask images</returns>
        public static IntermediateImages GetIntermediateImages(RawImage rawImage)
        {
            var length = rawImage.Width * rawImage.Height;

            using (var skeletonImage = new BufferWrapper(length))
            using (var filteredImage = new BufferWrapper(length))
            using (var binarizedImage = new BufferWrapper(length))
            using (var blockMask = new BufferWrapper(length))
            {
                int blockWidth = rawImage.Width;
                int blockHeight = rawImage.Height;
                HandleStaticNativeCall(() => Native.IEngine_GetIntermediateImages(
                    rawImage.ImageData, rawImage.Width, rawImage.Height,
                    skeletonImage.Buffer, filteredImage.Buffer, binarizedImage.Buffer, out blockWidth, out blockHeight, blockMask.Buffer));

                return new IntermediateImages(
                    new RawImage(skeletonImage.Data, rawImage.Width, rawImage.Height),
                    new RawImage(filteredImage.Data, rawImage.Width, rawImage.Height),
                    new RawImage(binarizedImage.Data, rawImage.Width, rawImage.Height),
                    new RawImage(blockMask.Data.Take(blockWidth * blockHeight).ToArray(), blockWidth, blockHeight)
                );
            }
        }

        /// <summary>
        /// Sets fingerprint with specified index from a file in User.
        /// Index == -1 means adding new fingerprint, Index == 0 and least the same as 'Count'
        /// is replacing fingerprint on given position (0based index).
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="fingerPosition">finger position</param>
        /// <param name="image">fingerprint image</param>
        /// <param name="imageMask">index to fingerprint image with 255 as finger prints in given image</param>
        /// <param name="minutiaePoints">minutiae points of original fingerprint</param>
        public static void SetFingerprintWithMinutiaePoints(User user, int index, FingerPosition fingerPosition, byte[] image, byte[] imageMask, Minutiae[] minutiaePoints)
        {
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_SetFingerprintWithMinutiaePoints(user, index, fingerPosition, image, image.Size(), imageMask, minutiaePoints, minutiaePoints.Size()));
        }

        /// <summary>
        /// Sets fingerprint with specified index from a file in User.
        /// Index == -1 means adding new fingerprint, Index == 0 and least the same as 'Count'
        /// is replacing fingerprint on given position (0based index).
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="fingerPosition">finger position</param>
        /// <param name="image">fingerprint image as .NET object</param>
        /// <param name="imageMask">index to fingerprint image with 255 as finger prints in given image</param>
        /// <param name="minutiaePoints">minutiae points of original fingerprint</param>
        public static void SetFingerprintWithMinutiaePoints(User user, int index, FingerPosition fingerPosition, Image image, byte[] imageMask, Minutiae[] minutiaePoints)
        {
            SetFingerprintWithMinutiaePoints(user, index, fingerPosition, image.ToByteArray(), imageMask, minutiaePoints);
        }

        /// <summary>
        /// Sets fingerprint with specified index from a file in User.
        /// Index == -1 means adding new fingerprint, Index == 0 and least the same as 'Count'
        /// is replacing fingerprint on given position (0based index).
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="position">finger position</param>
        /// <param name="rawImage">raw grayscale image as a byte array</param>
        /// <param name="width">image width</param>
        /// <param name="height">image height</param>
        /// <param name="imageMask">index to fingerprint image with 255 as finger prints in given image</param>
        /// <param name="minutiaePoints">minutiae points of original fingerprint</param>
        public static void SetFingerprintRAWWithMinutiaePoints(User user, int index, FingerPosition position, byte[] rawImage, int width, int height, byte[] imageMask, Minutiae[] minutiaePoints)
        {
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_SetFingerprintRAWWithMinutiaePoints(user, index, position, rawImage, width, height, imageMask, minutiaePoints, minutiaePoints.Size()));
        }

        /// <summary>
        /// The ‘SetPtrParameter’ sets internal configuration parameters that controls behaviour of IDKit.
        /// </summary>
        /// <param name="config">identifier for configuration value to be set</param>
        /// <param name="ptr">pointer to a value to be set</param>
        public static void SetPtrParameter(IEngineInternalConfig config, IntPtr ptr)
        {
            HandleStaticNativeCall(() => Native.IEngine_SetPtrParameter(config, ptr));
        }

        /// <summary>
        /// Reloads IDKit license.
        /// </summary>
        public static void ReloadLicense()
        {
            HandleStaticNativeCall(() => Native.IEngine_ReloadLicense());
        }

        /// <summary>
        /// Reloads IDKit configuration.
        /// </summary>
        public static void ReloadConfig()
        {
            HandleStaticNativeCall(() => Native.IEngine_ReloadConfig());
        }

        public static AccessMode GetAccessMode()
        {
            int accessMode = 0;
            HandleStaticNativeCall(() => Native.IEngine_GetAccessMode(ref accessMode));

            if (accessMode == 0)
                return AccessMode.ACCESS_MODE_READ_ONLY;

            if (accessMode == 1)
                return AccessMode.ACCESS_MODE_READ_WRITE;

            return AccessMode.ACCESS_MODE_UNKNOWN;
        }

        /// <summary>
        /// Converts raw iris image data into iris template and add it to User.
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="position">position of eye from which is the image (left or right)</param>
        /// <param name="imageType">type of image</param>
        /// <param name="irisImage">raw image data</param>
        /// <param name="expectedIrisRadius">expected iris radius dependent on resolution, or 0 when unknown</param>
        public static void AddIris(User user, IrisPosition position, IrisImageType imageType, byte[] irisImage, int expectedIrisRadius)
        {
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_AddIris(user, position, imageType, irisImage, irisImage.Size(), expectedIrisRadius));
        }

        /// <summary>
        /// Converts raw iris image data into iris template and add it to User.
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="position">position of eye from which is the image (left or right)</param>
        /// <param name="imageType">type of image</param>
        /// <param name="irisImage">raw image data</param>
        /// <param name="expectedIrisRadius">expected iris radius dependent on resolution, or 0 when unknown</param>
        public static void AddIris(User user, IrisPosition position, IrisImageType imageType, Image irisImage, int expectedIrisRadius)
        {
            AddIris(user, position, imageType, irisImage.ToByteArray(), expectedIrisRadius);
        }

        /// <summary>
        /// Converts iris image from file into iris template and add it to User.
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="position">position of eye from which is the image (left or right)</param>
        /// <param name="imageType">type of image</param>
        /// <param name="filename">filename of file that contains iris image</param>
        /// <param name="expectedIrisRadius">expected iris radius dependent on resolution, or 0 when unknown</param>
        public static void AddIrisFromFile(User user, IrisPosition position, IrisImageType imageType, string filename, int expectedIrisRadius)
        {
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_AddIrisFromFile(user, position, imageType, filename.ToNullTerminatedBytes(), expectedIrisRadius));
        }

        /// <summary>
        /// Adds iris template into User.
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="templateData">iris template</param>
        public static void AddIrisTemplate(User user, byte[] templateData)
        {
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_AddIrisTemplate(user, templateData, templateData.Size()));
        }

        /// <summary>
        /// Converts raw RAW image data into iris template and add it to User.
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="position">position of eye from which is the image (left or right)</param>
        /// <param name="imageType">type of image</param>
        /// <param name="rawImage">raw image data</param>
        /// <param name="width">image width</param>
        /// <param name="height">image height</param>
        /// <param name="expectedIrisRadius">expected iris radius dependent on resolution, or 0 when unknown</param>
        public static void AddIrisRAW(User user, IrisPosition position, IrisImageType imageType, byte[] rawImage, int width, int height, int expectedIrisRadius)
        {
            ExceptionHelper.CheckRawInput(rawImage, width, height, BytesPerPixel.One);
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_AddIrisRAW(user, position, imageType, rawImage, width, height, expectedIrisRadius));
        }

        /// <summary>
        /// Sets iris from image in User.
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="index">index of iris in user to be updated</param>
        /// <param name="position">position of eye from which is the image (left or right)</param>
        /// <param name="imageType">type of image</param>
        /// <param name="irisImage">iris image data</param>
        /// <param name="expectedIrisRadius">expected iris radius dependent on resolution, or 0 when unknown</param>
        public static void SetIris(User user, int index, IrisPosition position, IrisImageType imageType, byte[] irisImage, int expectedIrisRadius)
        {
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_SetIris(user, index, position, imageType, irisImage, irisImage.Size(), expectedIrisRadius));
        }
        /// <summary>
        /// Sets iris from image in User.
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="index">index of iris in user to be updated</param>
        /// <param name="position">position of eye from which is the image (left or right)</param>
        /// <param name="imageType">type of image</param>
        /// <param name="irisImage">image as .NET object</param>
        /// <param name="expectedIrisRadius">expected iris radius dependent on resolution, or 0 when unknown</param>
        public static void SetIris(User user, int index, IrisPosition position, IrisImageType imageType, Image irisImage, int expectedIrisRadius)
        {
            SetIris(user, index, position, imageType, irisImage.ToByteArray(), expectedIrisRadius);
        }
        /// <summary>
        /// Sets iris from raw image data in User.
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="index">index of iris in user to be updated</param>
        /// <param name="position">position of eye from which is the image (left or right)</param>
        /// <param name="imageType">type of image</param>
        /// <param name="rawImage">raw image data</param>
        /// <param name="width">image width</param>
        /// <param name="height">image height</param>
        /// <param name="expectedIrisRadius">expected iris radius dependent on resolution, or 0 when unknown</param>
        public static void SetIrisRAW(User user, int index, IrisPosition position, IrisImageType imageType, byte[] rawImage, int width, int height, int expectedIrisRadius)
        {
            ExceptionHelper.CheckRawInput(rawImage, width, height, BytesPerPixel.One);
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_SetIrisRAW(user, index, position, imageType, rawImage, width, height, expectedIrisRadius));
        }
        /// <summary>
        /// Sets iris template into User.
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="index">index of iris in user to be updated</param>
        /// <param name="templateData">iris template</param>
        public static void SetIrisTemplate(User user, int index, byte[] templateData)
        {
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_SetIrisTemplate(user, index, templateData, templateData.Size()));
        }

        /// <summary>
        /// Retrieves a iris template from User.
        /// </summary>
        /// <param name="user">pointer to TUser struct, from which the template will be retrieved</param>
        /// <param name="index">index of iris to be retrieved</param>
        public static byte[] GetIrisTemplate(User user, int index)
        {
            return HandleStaticUserMultiCall(user.ReadLock, () =>
            {
                int length = 0;

                HandleStaticNativeCall(() => Native.IEngine_GetIrisTemplate(user, index, null, ref length));
                byte[] templateData = new byte[length];
                HandleStaticNativeCall(() => Native.IEngine_GetIrisTemplate(user, index, templateData, ref length));
                return templateData;
            });
        }

        /// <summary>
        /// Removes iris from a User.
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="index">index of iris to be removed</param>
        public static void RemoveIris(User user, int index)
        {
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_RemoveIris(user, index));
        }

        /// <summary>
        /// Retrieves a number of irises in User
        /// </summary>
        /// <param name="user">pointer to TUser struct, from which the count will be retrieved</param>
        /// <returns>number of irises in User</returns>
        public static int GetIrisCount(User user)
        {
            int count = 0;
            HandleStaticUserNativeCall(user.ReadLock, () => Native.IEngine_GetIrisCount(user, out count));
            return count;
        }

        /// <summary>
        /// Retrieves iris quality from User.
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="irisIndex">index of iris to be retrieved</param>
        /// <returns>iris quality</returns>
        public static int GetIrisQuality(User user, int irisIndex)
        {
            int quality = 0;
            HandleStaticUserNativeCall(user.ReadLock, () => Native.IEngine_GetIrisQuality(user, irisIndex, out quality));
            return quality;
        }

        /// <summary>
        /// Retrieves iris position (left or right eye) from User.
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="irisIndex">index of iris whose position will be retrieved</param>
        /// <returns>position of iris from user (Left or right eye)</returns>
        public static IrisPosition GetIrisPosition(User user, int irisIndex)
        {
            var irisPosition = IrisPosition.UnknownEye;
            HandleStaticUserNativeCall(user.ReadLock, () => Native.IEngine_GetIrisPosition(user, irisIndex, out irisPosition));
            return irisPosition;
        }

        /// <summary>
        /// Sets iris position (left or right eye) to User.
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="irisIndex">index of iris whose position will be set</param>
        /// <param name="irisPosition">position of iris to be set</param>
        public static void SetIrisPosition(User user, int irisIndex, IrisPosition irisPosition)
        {
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_SetIrisPosition(user, irisIndex, irisPosition));
        }


        /// <summary>
        /// Retrieves fingerprint count from User.
        /// </summary>
        /// <param name="user">user handle</param>
        /// <returns>Count of registered fingerprints</returns>
        public static int GetFingerprintCount(User user)
        {
            int count = 0;
            HandleStaticUserNativeCall(user.ReadLock, () => Native.IEngine_GetFingerprintCount(user, out count));
            return count;
        }

        /// <summary>
        /// Retrieves fingerprint position from user by index
        /// </summary>
        /// <param name="user">user handle</param>
        /// <param name="index">index of fingerprint</param>
        /// <returns>position of fingerprint</returns>
        public static FingerPosition GetFingerPosition(User user, int index)
        {
            FingerPosition fingerPos = 0;
            HandleStaticUserNativeCall(user.ReadLock, () => Native.IEngine_GetFingerPosition(user, index, out fingerPos));
            return fingerPos;
        }

        /// <summary>
        /// Sets fingerprint position into user by index
        /// </summary>
        /// <param name="user">user handle</param>
        /// <param name="fingerprintIndex">index of fingerprint</param>
        /// <param name="fingerPosition">position of fingerprint</param>
        public static void SetFingerPosition(User user, int fingerprintIndex, FingerPosition fingerPosition)
        {
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_SetFingerPosition(user, fingerprintIndex, fingerPosition));
        }

        /// <summary>
        /// Determines whether fingerprint image is attached to user for given fingerprint index
        /// </summary>
        /// <param name="user">user handle</param>
        /// <param name="fingerprintIndex">index of fingerprint</param>
        /// <returns>fingerprint image exists</returns>
        public static bool FingerprintImageExists(User user, int fingerprintIndex)
        {
            int exists = 0;
            HandleStaticUserNativeCall(user.ReadLock, () => Native.IEngine_FingerprintImageExists(user, fingerprintIndex, out exists));
            return exists == 1;
        }

        /// <summary>
        /// Retrieves fingerprint image from user by index
        /// </summary>
        /// <param name="user">user handle</param>
        /// <param name="fingerprintIndex">index of fingerprint</param>
        /// <param name="format">requested image format</param>
        /// <returns>attached image data, or null when no image is attached</returns>
        public static byte[] GetFingerprintImage(User user, int fingerprintIndex, ImageFormat format)
        {
            return HandleStaticUserMultiCall(user.ReadLock, () =>
            {
                var length = 0;
                HandleStaticNativeCall(() => Native.IEngine_GetFingerprintImage(user, fingerprintIndex, format, IntPtr.Zero, ref length));

                if (length == 0)
                    return null;

                using (BufferWrapper imageBuffer = new BufferWrapper(length))
                {
                    HandleStaticNativeCall(() => Native.IEngine_GetFingerprintImage(user, fingerprintIndex, format, imageBuffer.Buffer, ref length));
                    return imageBuffer.Data;
                }
            });
        }

        /// <summary>
        /// Attaches image to user by fingerprint index
        /// </summary>
        /// <param name="user">user handle</param>
        /// <param name="fingerprintIndex">index of fingerprint</param>
        /// <param name="image">image bytes to be stored (raw or one of supported formats)</param>
        public static void AttachFingerprintImage(User user, int fingerprintIndex, byte[] image)
        {
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_AttachFingerprintImage(user, fingerprintIndex, image));
        }

        /// <summary>
        /// Attaches image to user by fingerprint index
        /// </summary>
        /// <param name="user">user handle</param>
        /// <param name="fingerprintIndex">index of fingerprint</param>
        /// <param name="image">image as .NET object to be stored (raw or one of supported formats)</param>
        public static void AttachFingerprintImage(User user, int fingerprintIndex, Image image)
        {
            AttachFingerprintImage(user, fingerprintIndex, image.ToByteArray());
        }

        /// <summary>
        /// Saves fingerprint image from user by index.
        /// Equivalent of call to 'GetFingerprintImage' and writing buffer to output file manually.
        /// </summary>
        /// <param name="user">user handle</param>
        /// <param name="fingerprintIndex">index of fingerprint</param>
        /// <param name="format">requested image format</param>
        /// <param name="fileName">destination filename</param>
        public static void SaveFingerprintImage(User user, int fingerprintIndex, ImageFormat format, string fileName)
        {
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_SaveFingerprintImage(user, fingerprintIndex, format, fileName.ToNullTerminatedBytes()));
        }

        /// <summary>
        /// Retrieves custom user data from User.
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <returns>custom data, or null when there is none</returns>
        public static byte[] GetCustomData(User user)
        {
            return HandleStaticUserMultiCall(user.ReadLock, () =>
            {
                int length = 0;
                HandleStaticNativeCall(() => Native.IEngine_GetCustomData(user, IntPtr.Zero, ref length));
                if (length == 0)
                    return null;

                using (BufferWrapper dataBuffer = new BufferWrapper(length))
                {
                    HandleStaticNativeCall(() => Native.IEngine_GetCustomData(user, dataBuffer.Buffer, ref length));
                    return dataBuffer.Data;
                }
            });
        }

        /// <summary>
        /// Sets custom user data in User.
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="data">custom data to be stored</param>
        public static void SetCustomData(User user, byte[] data)
        {
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_SetCustomData(user, data, data.Size()));
        }

        /// <summary>
        /// Serializes complete User in a buffer. User can be after call to this function easily deserialized from a buffer.
        /// </summary>
        /// <param name="user">pointer to TUser struct, from which will be serialized</param>
        /// <param name="serializeImages">indicate whether attached images should be serialized as well</param>
        /// <returns>serialized User</returns>
        public static byte[] SerializeUser(User user, bool serializeImages)
        {
            return HandleStaticUserMultiCall(user.WriteLock, () =>
            {
                int length = 0;

                HandleStaticNativeCall(() => Native.IEngine_SerializeUser(user, serializeImages, IntPtr.Zero, ref length));
                using (BufferWrapper dataBuffer = new BufferWrapper(length))
                {
                    HandleStaticNativeCall(() => Native.IEngine_SerializeUser(user, serializeImages, dataBuffer.Buffer, ref length));
                    return dataBuffer.Data;
                }
            });
        }


        /// <summary>
        /// Deserializes complete User from a serialized buffer
        /// </summary>
        /// <param name="user">pointer to TUser struct, into which will be serialized</param>
        /// <param name="buffer">serialized User</param>
        public static void DeserializeUser(User user, byte[] buffer)
        {
            using (BufferWrapper dataBuffer = new BufferWrapper(buffer))
            {
                HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_DeserializeUser(user, dataBuffer.Buffer));
            }
        }


        /// <summary>
        /// Exports User's Templates in byte array format.
        /// </summary>
        /// <param name="user">pointer to TUser struct, from which will be exported</param>
        /// <param name="format">format of exported template</param>
        /// <returns>template data</returns>
        public static byte[] ExportUserTemplate(User user, TemplateFormat format)
        {
            return HandleStaticUserMultiCall(user.ReadLock, () =>
            {
                int length = 0;

                HandleStaticNativeCall(() => Native.IEngine_ExportUserTemplate(user, format, IntPtr.Zero, ref length));
                using (BufferWrapper dataBuffer = new BufferWrapper(length))
                {
                    HandleStaticNativeCall(() => Native.IEngine_ExportUserTemplate(user, format, dataBuffer.Buffer, ref length));
                    return dataBuffer.Data;
                }
            });
        }

        /// <summary>
        /// Imports User's Template into User from byte array.
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="format">format of template to be imported</param>
        /// <param name="templateData">template data to be imported</param>
        public static void ImportUserTemplate(User user, TemplateFormat format, byte[] templateData)
        {
            using (BufferWrapper dataBuffer = new BufferWrapper(templateData))
            {
                HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_ImportUserTemplate(user, format, dataBuffer.Buffer));
            }
        }

        /// <summary>
        /// Extract size compact template from User's Template.
        /// </summary>
        /// <param name="user">A TUser object, from which compact template will be extracted</param>
        /// <param name="fingerprintIndex">Index of user's fingerprint specifying source data for compact template extraction.</param>
        /// <param name="maxTemplateSize">Maximum region size in bytes allocated for the resulting compact template.</param>
        /// <returns>Template</returns>
        public static byte[] ExportCompactTemplate(User user, int fingerprintIndex, int maxTemplateSize)
        {
            return HandleStaticUserMultiCall(user.ReadLock, () =>
            {
                int length = 0;

                HandleStaticNativeCall(() => Native.IEngine_ExportCompactTemplate(user, fingerprintIndex, maxTemplateSize, IntPtr.Zero, ref length));
                using (BufferWrapper dataBuffer = new BufferWrapper(length))
                {
                    HandleStaticNativeCall(() => Native.IEngine_ExportCompactTemplate(user, fingerprintIndex, maxTemplateSize, dataBuffer.Buffer, ref length));
                    return dataBuffer.Data;
                }
            });
        }

        /// <summary>
        /// Parse compact template and add it to User.
        /// </summary>
        /// <param name="user">pointer to TUser struct</param>
        /// <param name="compactTemplate">compact template to import</param>
        public static void ImportCompactTemplate(User user, byte[] compactTemplate, FingerPosition fingerPosition)
        {
            using (BufferWrapper dataBuffer = new BufferWrapper(compactTemplate))
            {
                HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_ImportCompactTemplate(user, dataBuffer.Buffer, fingerPosition));
            }
        }

        public static void SetFingerprint(User user, int index, FingerPosition position, byte[] fingerprintImage)
        {
            using (BufferWrapper imageBuffer = new BufferWrapper(fingerprintImage))
            {
                HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_SetFingerprint(user, index, position, imageBuffer.Buffer, imageBuffer.Size));
            }
        }

        public static void SetFingerprint(User user, int index, FingerPosition position, Image fingerprintImage)
        {
            SetFingerprint(user, index, position, fingerprintImage.ToByteArray());
        }

        public static void SetFingerprintRAW(User user, int index, FingerPosition position, byte[] rawImage, int width, int height)
        {
            ExceptionHelper.CheckRawInput(rawImage, width, height, BytesPerPixel.One);

            using (BufferWrapper imageBuffer = new BufferWrapper(rawImage))
            {
                HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_SetFingerprintRAW(user, index, position, imageBuffer.Buffer, width, height));
            }
        }

        public static void SetFingerprintFromUser(User user, int index, User fromUser, int fromIndex, bool withImage)
        {
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_SetFingerprintFromUser(user, index, fromUser, fromIndex, withImage));
        }


        #region Global Parameters Functions

        /// <summary>
        /// Sets the global parameter value
        /// </summary>
        /// <param name="parameter">global parameter to set</param>
        /// <param name="paramValue">parameter value to be set</param>
        public static void SetParameter(GlobalParameter parameter, int paramValue)
        {
            HandleStaticNativeCall(() => Native.IEngine_SetParameter((IENGINE_CONFIG)parameter, paramValue));
        }

        /// <summary>
        /// Gets the global parameter value
        /// </summary>
        /// <param name="parameter">global parameter to get</param>
        /// <returns>parameter value</returns>
        public static int GetParameter(GlobalParameter parameter)
        {
            int paramValue = 0;

            HandleStaticNativeCall(() => Native.IEngine_GetParameter((IENGINE_CONFIG)parameter, out paramValue));
            return paramValue;
        }

        /// <summary>
        /// Sets a AES_256 encryption key
        /// </summary>
        /// <param name="key">AES_256 encryption key</param>
        public static void SetCryptKey(byte[] key)
        {
            if (key.Size() != CRYPT_KEY_LENGTH)
                throw new IEngineConnectorException("Invalid crypt key length. Expected key length [" + CRYPT_KEY_LENGTH + "]");

            HandleStaticNativeCall(() => Native.IEngine_SetCryptKey(key));
        }

        /// <summary>
        /// Sets the file the log is written to.
        /// </summary>
        /// <param name="filename">File to where log will be written. On unix system you can use /dev/stderr and /dev/stdout to log into console. Windows using LPT1</param>
        public static void SetLogFile(string filename)
        {
            HandleStaticNativeCall(() => Native.IEngine_SetLogFile(filename.ToNullTerminatedBytes()));
        }

        #region New methods for PackIDKit6 from PackIDKit4

        /// <summary>
        /// Retrieves product string (Name and version)
        /// </summary>
        /// <returns>product info string including .NET version</returns>
        public static string GetProductString()
        {
            string idKitProductInfo = Marshal.PtrToStringAnsi(HandleStaticNativeCall(Native.IEngine_GetProductString, "GetProductString failed"));

            // append current .NET IDKit version (unversioned part of product string)
            Version thisLibVersion = Assembly.GetExecutingAssembly().GetName().Version;
            return idKitProductInfo + " (.NET: " + thisLibVersion + ")";
        }

        /// <summary>
        /// Retrieves maximum user limit
        /// </summary>
        /// <returns>maximum user limit</returns>
        public static int GetUserLimit()
        {
            int userLimit = 0;
            HandleStaticNativeCall(() => Native.IEngine_GetUserLimit(out userLimit));

            return userLimit;
        }


        /// <summary>
        /// Retrieves Hardware ID
        /// </summary>
        /// <returns>Hardware Id string</returns>
        public static byte[] GetHardwareId()
        {
            int length = 0;
            HandleStaticNativeCall(() => Native.IEngine_GetHardwareId(IntPtr.Zero, ref length));
            using (BufferWrapper dataBuffer = new BufferWrapper(length))
            {
                HandleStaticNativeCall(() => Native.IEngine_GetHardwareId(dataBuffer.Buffer, ref length));
                return dataBuffer.Data;
            }
        }


        /// <summary>
        /// Retrieves license information in one call.
        /// Replaces calls: GetHardwareId, GetUserLimit, GetClientLimit, GetLicenseExpiration
        /// </summary>
        /// <returns>hardware id, client id, user and client limits, expiration date and license file location</returns>
        public static LicenseInformation GetLicenseInformation()
        {
            int hwIdLength = 0;
            int clientIdLength = 0;
            LicenseInformation info = new LicenseInformation();
            HandleStaticNativeCall(() => Native.IEngine_GetLicenseInformation(
                IntPtr.Zero, ref hwIdLength,
                IntPtr.Zero, ref clientIdLength,
                out info.UserLimit, out info.ClientLimit, out info.ExpirationYear, out info.ExpirationMonth, out info.ExpirationDay,
                IntPtr.Zero));

            using (var hwId = new BufferWrapper(hwIdLength))
            using (var clientId = new BufferWrapper(clientIdLength))
            using (var licFilePath = new BufferWrapper(MAX_MINUTIAE_COUNT))
            {
                HandleStaticNativeCall(() => Native.IEngine_GetLicenseInformation(
                    hwId.Buffer, ref hwIdLength,
                    clientId.Buffer, ref clientIdLength,
                    out info.UserLimit, out info.ClientLimit, out info.ExpirationYear, out info.ExpirationMonth, out info.ExpirationDay,
                    licFilePath.Buffer));

                info.HwId = hwId.Data;
                info.ClientId = clientId.Data;
                info.LicenseFileLocation = licFilePath.Data;
            }
            return info;
        }

        /// <summary>
        /// Retrieves license entry value based on 'key' (used for advanced licensing options)
        /// </summary>
        /// <param name="key">key name of value to be retrieved</param>
        /// <returns>license entry value</returns>
        public static string GetLicenseValue(string key)
        {
            int length = 0;
            HandleStaticNativeCall(() => Native.IEngine_GetLicenseValue(key.ToNullTerminatedBytes(), null, ref length));

            byte[] asciiValue = new byte[length];
            HandleStaticNativeCall(() => Native.IEngine_GetLicenseValue(key.ToNullTerminatedBytes(), asciiValue, ref length));

            return Encoding.UTF8.GetString(asciiValue, 0, asciiValue.Length - 1);
        }
        #endregion


        /// <summary>
        /// Obtains description text of an error code
        /// </summary>
        /// <param name="code">error code</param>
        public static string GetErrorMsg(int code)
        {
            return Marshal.PtrToStringAnsi(HandleStaticNativeCall(() => Native.IEngine_GetErrorMsg(code), "GetErrorMsg failed"));
        }

        /// <summary>
        /// Obtains IDKit service state
        /// </summary>
        public static string GetServiceState()
        {
            var result = 0;
            var response = Marshal.PtrToStringAnsi(Native.IEngine_GetServiceState(ref result));
            IEngineException.Check<ExceptionInitializer>(result);

            return response;
        }

        #endregion

        #region User tag functions

        /// <summary>
        /// Sets an integer value to the User custom fields.
        /// </summary>
        /// <param name="user">pointer to a TUser structure</param>
        /// <param name="name">10 characters ANSI name of the field</param>
        /// <param name="value">value</param>
        public static void SetIntTag(User user, string name, int value)
        {
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_SetIntTag(user, name.ToNullTerminatedBytes(), value));
        }

        /// <summary>
        /// Retrieves an integer value from the User custom fields.
        /// </summary>
        /// <param name="user">pointer to a TUser structure</param>
        /// <param name="name">10 characters ANSI name of the field</param>
        /// <returns>value associated with given field name</returns>
        public static int GetIntTag(User user, string name)
        {
            int value = 0;
            HandleStaticUserNativeCall(user.ReadLock, () => Native.IEngine_GetIntTag(user, name.ToNullTerminatedBytes(), out value));
            return value;
        }

        /// <summary>
        /// Sets a string value to the User custom fields.
        /// </summary>
        /// <param name="user">pointer to a TUser structure</param>
        /// <param name="name">10 characters ANSI name of the field</param>
        /// <param name="value">value</param>
        public static void SetStringTag(User user, string name, string value)
        {
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_SetStringTag(user, name.ToNullTerminatedBytes(), value.ToNullTerminatedBytes()));
        }

        /// <summary>
        /// Retrieves a string value from the User custom fields.
        /// </summary>
        /// <param name="user">pointer to a TUser structure</param>
        /// <param name="name">10 characters ANSI name of the field</param>
        /// <returns>value associated with given field name</returns>
        public static string GetStringTag(User user, string name)
        {
            return HandleStaticUserMultiCall(user.ReadLock, () =>
            {
                int length = 0;
                HandleStaticNativeCall(() => Native.IEngine_GetStringTag(user, name.ToNullTerminatedBytes(), null, ref length));

                byte[] asciiValue = new byte[length];
                HandleStaticNativeCall(() => Native.IEngine_GetStringTag(user, name.ToNullTerminatedBytes(), asciiValue, ref length));
                return Encoding.UTF8.GetString(asciiValue, 0, asciiValue.Length - 1);
            });
        }

        /// <summary>
        /// Checks the User custom fields for field with a given name.
        /// </summary>
        /// <param name="user">pointer to a TUser structure</param>
        /// <param name="name">10 characters ANSI name of the field</param>
        /// <returns>tag is present</returns>
        public static bool HasTag(User user, string name)
        {
            var present = 0;
            HandleStaticUserNativeCall(user.ReadLock, () => Native.IEngine_HasTag(user, name.ToNullTerminatedBytes(), out present));
            return present > 0;
        }

        /// <summary>
        /// Removes field from the User custom fields.
        /// </summary>
        /// <param name="user">pointer to a TUser structure</param>
        /// <param name="name">10 characters ANSI name of the field</param>
        public static void ClearTag(User user, string name)
        {
            HandleStaticUserNativeCall(user.WriteLock, () => Native.IEngine_ClearTag(user, name.ToNullTerminatedBytes()));
        }

        /// <summary>
        /// Retrieves the count of field in the User custom fields.
        /// </summary>
        /// <param name="user">pointer to a TUser structure</param>
        /// <returns>count of tags in user</returns>
        public static int GetTagCount(User user)
        {
            int count = 0;
            HandleStaticUserNativeCall(user.ReadLock, () => Native.IEngine_GetTagCount(user, out count));
            return count;
        }

        /// <summary>
        /// Retrieves the custom field name by index.
        /// </summary>
        /// <param name="user">pointer to a TUser structure</param>
        /// <param name="offset">index of a field, index must be in range [0, GetTagCount)</param>
        /// <returns>tag name</returns>
        public static string GetTagName(User user, int offset)
        {
            return HandleStaticUserMultiCall(user.ReadLock, () =>
            {
                int length = 0;
                HandleStaticNativeCall(() => Native.IEngine_GetTagName(user, offset, null, ref length));

                byte[] asciiName = new byte[length];
                HandleStaticNativeCall(() => Native.IEngine_GetTagName(user, offset, asciiName, ref length));
                return Encoding.UTF8.GetString(asciiName, 0, asciiName.Length - 1);
            });
        }
        #endregion

    }
}
