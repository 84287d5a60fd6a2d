/*
 * Declares the managed entry points into the native idkit.dll library, with one static extern
 * method per native function. The functions cover engine setup and licensing, editing per-user
 * records, templates and serialization, tags, ID collections, image conversion, database storage
 * and search, matching, face, iris, configuration and diagnostics. Six calls return IntPtr: three
 * Init* functions return opaque handles for a user, a collection and a connection, and three
 * return native-owned text or state; every other call returns an Int32 status code. Handles go
 * back into the other calls as IntPtr arguments. Nothing here checks codes, frees memory or
 * converts strings, so callers must do all of that.
 */
using System;
using System.Runtime.InteropServices;
using Fenlaza.Sdk.Commons;
using Fenlaza.Sdk.Commons.Enums;

namespace Fenlaza.IDKit {

	/// <summary>
	/// The class holds no state and does no checks, so callers must keep any call order the native
	/// library requires, and must read each returned status code.
	/// </summary>
	internal class Native {
		/// <summary>
		/// Every attribute uses this name. The runtime resolves it with the platform loader the
		/// first time any import is called, not when the class loads. A missing library therefore
		/// shows up as DllNotFoundException at that first call, and a missing export shows up as
		/// EntryPointNotFoundException.
		/// </summary>
		public const string DLL_NAME = "idkit.dll";



		/// <summary>
		/// All declarations use default DllImport settings: the platform calling convention, no
		/// SetLastError, and an entry point equal to the method name. Renaming any method here
		/// breaks its binding unless EntryPoint is set explicitly.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_InitModule();

		/// <summary>
		/// The text is passed as a byte array, so the marshaller sends a pointer to the first
		/// element and adds no encoding or terminator. The native side receives exactly the bytes
		/// the caller built.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_InitClient(Byte[] connectionString);

		/// <summary>
		/// A C array carries no size, so the byte count goes separately. A wrong length is not
		/// checked against the array on this side.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_InitWithLicense(Byte[] license, Int32 length);

		/// <summary>
		/// Byte arrays are blittable, so they are pinned for the call and native writes into
		/// challenge are visible afterwards. challenge_size is out, so only the native side sets
		/// it.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_InitWithChallenge(byte[] challenge, out int challenge_size, byte[] hmac_signature, int hmac_size);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_CheckLicense();

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_TerminateModule();



		[DllImport(DLL_NAME)]
		public static extern IntPtr IEngine_InitUser();

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_FreeUser(IntPtr user);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_ClearUser(IntPtr user);

		/// <summary>
		/// A bool parameter is marshalled by default as a 4-byte Win32 BOOL, with nonzero meaning
		/// true. The same applies to the withImage and serializeImages flags further down.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_CopyUser(IntPtr srcUser, IntPtr dstUser, bool withImages);



		/// <summary>
		/// FingerPosition and the other enum parameters travel as their underlying integer values.
		/// The image bytes and imgSize describe the same buffer.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_AddFingerprint(IntPtr user, FingerPosition position, Byte[] image, Int32 imgSize);

		/// <summary>
		/// For RAW input the size is given as width and height instead of a byte count. The array
		/// length is not compared with width times height here.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_AddFingerprintRAW(IntPtr user, FingerPosition position, Byte[] image, Int32 width, Int32 height);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_AddFingerprintFromUser(IntPtr user, IntPtr fromUser, Int32 fromIndex, bool withImage);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_AddFingerprintFromFile(IntPtr user, FingerPosition position, Byte[] filename);

		/// <summary>
		/// Unlike the Add variants, the image here is an IntPtr. The caller must supply unmanaged
		/// or pinned memory and keep it valid for the whole call.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_SetFingerprint(IntPtr user, Int32 index, FingerPosition position, IntPtr image, Int32 imgSize);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_SetFingerprintRAW(IntPtr user, Int32 index, FingerPosition position, IntPtr image, Int32 width, Int32 height);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_SetFingerprintFromUser(IntPtr user, Int32 index, IntPtr fromUser, Int32 fromIndex, bool withImage);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_RemoveFingerprint(IntPtr user, Int32 index);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_SetFingerPosition(IntPtr user, Int32 index, FingerPosition position);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_SetCustomData(IntPtr user, byte[] data, int length);

		/// <summary>
		/// Count-style results are out parameters, so the caller's initial value is never sent to
		/// the native side.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_GetFingerprintCount(IntPtr user, out Int32 count);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_GetFingerPosition(IntPtr user, Int32 index, out FingerPosition position);

		/// <summary>
		/// length is ref, so the caller's value goes in and the native side may overwrite it. The
		/// image buffer is a raw pointer that the caller allocates or pins. The same ref-length
		/// shape recurs for minutiae images, custom data, exports, serialization and conversions.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_GetFingerprintImage(IntPtr user, Int32 index, Fenlaza.IDKit.Enums.ImageFormat format, IntPtr image, ref Int32 length);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_FingerprintImageExists(IntPtr user, Int32 index, out Int32 exists);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_SaveFingerprintImage(IntPtr user, Int32 index, Fenlaza.IDKit.Enums.ImageFormat format, Byte[] filename);

		/// <summary>
		/// [Out] makes the marshaller copy the Minutiae elements back after the call even if the
		/// struct is not blittable. No capacity is passed, only the array's address, and count
		/// comes back as out.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_GetMinutiaePoints(IntPtr user, Int32 index, out Int32 count, [Out]Minutiae[] minutiae);

		/// <summary>
		/// This follows the same [Out] array shape as the minutiae call, using CriticalPoint
		/// elements.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_GetDeltasAndCores(IntPtr user, Int32 index, out Int32 count, [Out]Fenlaza.IDKit.Structures.CriticalPoint[] criticalPoints);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_GetMinutiaeImage(IntPtr user, Int32 index, Fenlaza.IDKit.Enums.ImageFormat format, IntPtr image, ref Int32 length);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_SaveMinutiaeImage(IntPtr user, Int32 index, Fenlaza.IDKit.Enums.ImageFormat format, byte[] filename);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_GetFingerprintQuality(IntPtr user, Int32 index, out Int32 quality);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_GetCustomData(IntPtr user, IntPtr data, ref Int32 length);

		/// <summary>
		/// The source image is a managed byte array, while the three image outputs and blockMask
		/// are raw pointers the caller must provide. The block dimensions come back as out values.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_GetIntermediateImages(byte[] rawImage, Int32 width, Int32 height, IntPtr skeletonImage, IntPtr filteredImage, IntPtr bufferedImage,
			out Int32 blockWidth, out Int32 blockHeight, IntPtr blockMask);



		/// <summary>
		/// Export uses the ref-length buffer pattern. The matching import takes only a pointer, so
		/// no size accompanies the template data on the way in.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_ExportUserTemplate(IntPtr user, Fenlaza.IDKit.Enums.TemplateFormat format, IntPtr templateData, ref Int32 length);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_ImportUserTemplate(IntPtr user, Fenlaza.IDKit.Enums.TemplateFormat format, IntPtr templateData);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_ExportCompactTemplate(IntPtr user, Int32 index, Int32 maxTemplateSize, IntPtr templateData, ref Int32 length);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_ImportCompactTemplate(IntPtr user, IntPtr templateData, Fenlaza.Sdk.Commons.Enums.FingerPosition position);

		/// <summary>
		/// The serialization buffer uses the ref-length pattern. DeserializeUser receives only the
		/// buffer pointer.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_SerializeUser(IntPtr user, bool serializeImages, IntPtr buffer, ref Int32 length);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_DeserializeUser(IntPtr user, IntPtr buffer);



		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_AttachFingerprintImage(IntPtr user, Int32 index, byte[] image);



		/// <summary>
		/// Tag names and values go as raw byte arrays with no length argument. The marshaller
		/// appends nothing, so any terminator must already be in the bytes.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_SetStringTag(IntPtr user, byte[] name, byte[] value);

		/// <summary>
		/// For a blittable byte array, pinning already makes native writes visible. [Out] states
		/// the direction, and length carries the size both ways.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_GetStringTag(IntPtr user, byte[] name, [Out]byte[] value, ref Int32 length);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_ClearTag(IntPtr user, byte[] name);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_HasTag(IntPtr user, byte[] name, out Int32 present);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_SetIntTag(IntPtr user, byte[] name, Int32 value);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_GetIntTag(IntPtr user, byte[] name, out Int32 value);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_GetTagCount(IntPtr user, out Int32 count);

		/// <summary>
		/// offset selects which tag name to read. The name comes back into the [Out] buffer, and
		/// length is updated by reference.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_GetTagName(IntPtr user, Int32 offset, [Out]byte[] name, ref Int32 length);



		/// <summary>
		/// This collection handle is passed to IEngine_GetAllUserIDs and IEngine_GetUserIDsByQuery.
		/// It is read back with IEngine_GetCollectionSize and IEngine_GetCollectionIDs, and
		/// released with IEngine_FreeCollection.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern IntPtr IEngine_InitCollection();

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_FreeCollection(IntPtr collection);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_GetCollectionSize(IntPtr collection, out Int32 count);

		/// <summary>
		/// The marshaller passes only the ids array's address, so count is the only size
		/// information the native side receives.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_GetCollectionIDs(IntPtr collection, [Out]Int32[] ids, Int32 count);



		/// <summary>
		/// The BMP input is a pointer plus imgSize, the raw output is a caller-supplied pointer,
		/// and the dimensions come back as out values.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_ConvertBmp2RawImage(IntPtr image, Int32 imgSize, IntPtr raw, out Int32 width, out Int32 height);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_ConvertRawImage2Bmp(IntPtr raw, Int32 width, Int32 height, IntPtr image, ref Int32 length);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_ConvertImage(IntPtr inImage, Int32 length, Fenlaza.IDKit.Enums.ImageFormat format, IntPtr outImage, ref Int32 outLength);

		/// <summary>
		/// outWidth and outHeight are ref, so the caller's values are sent in and may be replaced.
		/// dpi is a plain input.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_RescaleImage(IntPtr inImage, Int32 inWidth, Int32 inHeight, Int32 dpi, IntPtr outImage, ref Int32 outWidth, ref Int32 outHeight);

        /// <summary>
        /// afisClass is ref rather than out, so the caller's initial value also reaches the native
        /// side.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern Int32 IEngine_GetFingerprintClass(Byte[] fingerprintImage, Int32 length, ref Int32 afisClass);

        [DllImport(DLL_NAME)]
        public static extern Int32 IEngine_GetFingerprintPresence(Byte[] fingerprintImage, Int32 length, ref Int32 presence);

        /// <summary>
        /// This returns a connection handle, which IEngine_SelectConnection and
        /// IEngine_CloseConnection take back. Nothing here releases it automatically.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern IntPtr IEngine_InitConnection();

        [DllImport(DLL_NAME)]
        public static extern Int32 IEngine_SelectConnection(IntPtr connection);

        [DllImport(DLL_NAME)]
        public static extern Int32 IEngine_CloseConnection(IntPtr connection);

		/// <summary>
		/// The connection string is a byte array passed as is, like the one given to
		/// IEngine_InitClient.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_Connect(Byte[] connectionString);



		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_ClearDatabase();

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_GetUserCount(out Int32 count);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_GetMemoryUsage(out Int32 usage);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_GetAllUserIDs(IntPtr collection);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_GetUserIDsByQuery(IntPtr collection, byte[] query);

		/// <summary>
		/// This takes an existing user handle and an integer ID. The native call receives the
		/// handle, not a new object.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_GetUser(IntPtr user, Int32 id);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_UserExists(Int32 id, out Int32 exists);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_GetUserIfExists(IntPtr user, Int32 id, out Int32 exists);

		/// <summary>
		/// IEngine_RegisterUser returns the new ID through out, while IEngine_RegisterUserAs takes
		/// an ID chosen by the caller.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_RegisterUser(IntPtr user, out Int32 id);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_RegisterUserAs(IntPtr user, Int32 id);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_UpdateUser(IntPtr user, Int32 id);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_RemoveUser(Int32 id);



		/// <summary>
		/// ids and scores are separate [Out] arrays with no size argument. The marshaller passes
		/// only their addresses.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_FindUser(IntPtr user, [Out]Int32[] ids, [Out]Int32[] scores);

		/// <summary>
		/// selectedIds is input only and its length goes as selectionCount. The result arrays
		/// follow the same shape as in IEngine_FindUser.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_FindUserInSelection(IntPtr user, Int32 selectionCount, Int32[] selectedIds, [Out]Int32[] ids, [Out]Int32[] scores);

		/// <summary>
		/// An IntPtr array is marshalled as a block of pointer-sized values. recordCount is the
		/// only length the native side gets for it.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_FindUserInMemory(IntPtr user, Int32 recordCount, IntPtr[] recordsInMemory, [Out]Int32[] ids, [Out]Int32[] scores);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_FindUserByQuery(IntPtr user, byte[] query, [Out]Int32[] ids, [Out]Int32[] scores);

		/// <summary>
		/// The fingerprint searches add a bestIndexes output array alongside ids and scores, and
		/// take the probe finger's index within the user.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_FindFingerprint(IntPtr user, Int32 index, [Out]Int32[] ids, [Out]Int32[] bestIndexes, [Out]Int32[] scores);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_FindFingerprintInSelection(IntPtr user, Int32 index, Int32 selectionCount, Int32[] selectedIds, [Out]Int32[] ids, [Out]Int32[] bestIndexes, [Out]Int32[] scores);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_FindFingerprintInMemory(IntPtr user, Int32 index, Int32 recordCount, IntPtr[] recordsInMemory, [Out]Int32[] ids, [Out]Int32[] bestIndexes, [Out]Int32[] scores);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_FindFingerprintByQuery(IntPtr user, Int32 index, byte[] query, [Out]Int32[] ids, [Out]Int32[] bestIndexes, [Out]Int32[] scores);

		/// <summary>
		/// The filename is passed as raw bytes in whatever encoding the caller chose.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_SetFingerprintFromFile(IntPtr user, Int32 fingerprintIndex, FingerPosition fingerPosition, Byte[] filename);



		/// <summary>
		/// Both the score and the count of matching fingers come back through out parameters.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_MatchUserEx(IntPtr user, Int32 id, out Int32 score, out Int32 matchingFingersCount);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_MatchUsersEx(IntPtr user1, IntPtr user2, out Int32 score, out Int32 matchingFingersCount);

		/// <summary>
		/// modalities is passed straight through as an Int32.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_MatchUsersModalities(IntPtr user1, IntPtr user2, Int32 modalities, out Int32 score);



		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_MatchFingerprint(IntPtr user, Int32 index, Int32 id, out Int32 bestIndex, out Int32 score);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_MatchFingerprints(IntPtr user1, Int32 index1, IntPtr user2, Int32 index2, out Int32 score);

		/// <summary>
		/// The transformation comes back as two Int32 offsets and a single byte dAngle. A byte is
		/// used here, so the angle cannot exceed 255 in this signature.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_MatchFingerprints_transformation(IntPtr user, Int32 index, IntPtr user2, Int32 index2, out Int32 score, out Int32 dx, out Int32 dy, out Byte dAngle);

		/// <summary>
		/// The three association buffers are caller-supplied raw pointers with no capacity
		/// argument. associationCount comes back as out.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_MatchFingerprintsEx(IntPtr user, Int32 index, IntPtr user2, Int32 index2, out Int32 score, out Int32 dx, out Int32 dy, out byte dAngle, out Int32 associationCount, IntPtr assocProbeMinutiae, IntPtr assocGalleryMinutiae, IntPtr assocQuality);



		/// <summary>
		/// The face size limits are Int32 in these calls. Image input follows the same
		/// byte-array-plus-size shape as fingerprints.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_AddFace(IntPtr user, byte[] faceImage, Int32 imgSize, Int32 minFaceSize, Int32 maxFaceSize);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_AddFaceRAW(IntPtr user, byte[] rawImage, Int32 width, Int32 height, Int32 minFaceSize, Int32 maxFaceSize);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_AddFaceFromFile(IntPtr user, byte[] filename, Int32 minFaceSize, Int32 maxFaceSize);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_AddFaceTemplate(IntPtr user, byte[] templateData, Int32 length);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_SetFace(IntPtr user, Int32 faceIndex, byte[] faceImage, Int32 imgSize, Int32 minFaceSize, Int32 maxFaceSize);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_SetFaceRAW(IntPtr user, Int32 faceIndex, byte[] rawImage, Int32 width, Int32 height, Int32 minFaceSize, Int32 maxFaceSize);

        /// <summary>
        /// The Relative variants have the same shape but pass minFaceSize and maxFaceSize as 32-bit
        /// floats.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern Int32 IEngine_AddFaceRelative(IntPtr user, byte[] faceImage, Int32 imgSize, float minFaceSize, float maxFaceSize);

        [DllImport(DLL_NAME)]
        public static extern Int32 IEngine_AddFaceRAWRelative(IntPtr user, byte[] rawImage, Int32 width, Int32 height, float minFaceSize, float maxFaceSize);

        [DllImport(DLL_NAME)]
        public static extern Int32 IEngine_AddFaceFromFileRelative(IntPtr user, byte[] filename, float minFaceSize, float maxFaceSize);

        [DllImport(DLL_NAME)]
        public static extern Int32 IEngine_SetFaceRelative(IntPtr user, Int32 faceIndex, byte[] faceImage, Int32 imgSize, float minFaceSize, float maxFaceSize);

        [DllImport(DLL_NAME)]
        public static extern Int32 IEngine_SetFaceRAWRelative(IntPtr user, Int32 faceIndex, byte[] rawImage, Int32 width, Int32 height, float minFaceSize, float maxFaceSize);

        /// <summary>
        /// The face template goes in as a byte array with an explicit length, and has to match the
        /// buffer for the native side to read it correctly.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern Int32 IEngine_SetFaceTemplate(IntPtr user, Int32 faceIndex, byte[] templateData, Int32 length);

        /// <summary>
        /// templateData has no [Out] attribute, but as a blittable byte array it is pinned, so
        /// native writes are still visible. length is updated by reference.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern Int32 IEngine_GetFaceTemplate(IntPtr user, Int32 faceIndex, byte[] templateData, ref Int32 length);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_GetFaceCount(IntPtr user, out Int32 count);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_RemoveFace(IntPtr user, Int32 faceIndex);

		/// <summary>
		/// uid names a stored user. bestIndex and score come back as out values.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_MatchFace(IntPtr user, Int32 index, Int32 uid, out Int32 bestIndex, out Int32 score);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_MatchFaces(IntPtr user, Int32 index, IntPtr user2, Int32 index2, out Int32 score);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_GetFaceQuality(IntPtr user, Int32 faceIndex, out Int32 quality);



		/// <summary>
		/// The two iris enums travel as integers. expectedIrisRadius is a plain Int32 input.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_AddIris(IntPtr user, Fenlaza.IDKit.Enums.IrisPosition position, Fenlaza.IDKit.Enums.IrisImageType imageType, Byte[] image, Int32 imgSize, Int32 expectedIrisRadius);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_AddIrisFromFile(IntPtr user, Fenlaza.IDKit.Enums.IrisPosition position, Fenlaza.IDKit.Enums.IrisImageType imageType, Byte[] filename, Int32 expectedIrisRadius);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_AddIrisTemplate(IntPtr user, Byte[] templateData, Int32 length);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_AddIrisRAW(IntPtr user, Fenlaza.IDKit.Enums.IrisPosition position, Fenlaza.IDKit.Enums.IrisImageType imageType, Byte[] rawImage, Int32 width, Int32 height, Int32 expectedIrisRadius);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_SetIris(IntPtr user, Int32 index, Fenlaza.IDKit.Enums.IrisPosition position, Fenlaza.IDKit.Enums.IrisImageType imageType, Byte[] image, Int32 imgSize, Int32 expectedIrisRadius);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_SetIrisRAW(IntPtr user, Int32 index, Fenlaza.IDKit.Enums.IrisPosition position, Fenlaza.IDKit.Enums.IrisImageType imageType, Byte[] rawImage, Int32 width, Int32 height, Int32 expectedIrisRadius);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_SetIrisTemplate(IntPtr user, Int32 index, Byte[] templateData, Int32 length);

		/// <summary>
		/// This uses the same byte-array and ref-length shape as IEngine_GetFaceTemplate.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_GetIrisTemplate(IntPtr user, Int32 index, Byte[] templateData, ref Int32 length);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_RemoveIris(IntPtr user, Int32 index);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_GetIrisCount(IntPtr user, out Int32 count);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_MatchIris(IntPtr user, Int32 index, Int32 uid, out Int32 bestIndex, out Int32 score);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_MatchIrises(IntPtr user, Int32 index, IntPtr user2, Int32 index2, out Int32 score);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_GetIrisQuality(IntPtr user, Int32 irisIndex, out Int32 quality);

		/// <summary>
		/// The position comes back as the enum through out, so only the native side sets it.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_GetIrisPosition(IntPtr user, Int32 irisIndex, out Fenlaza.IDKit.Enums.IrisPosition irisPosition);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_SetIrisPosition(IntPtr user, Int32 irisIndex, Fenlaza.IDKit.Enums.IrisPosition irisPosition);



		/// <summary>
		/// The parameter enum comes from the Commons namespace. The value is an Int32 read through
		/// out, and IEngine_SetParameter writes it.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_GetParameter(Fenlaza.Sdk.Commons.Enums.IENGINE_CONFIG parameter, out Int32 paramValue);

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_SetParameter(Fenlaza.Sdk.Commons.Enums.IENGINE_CONFIG parameter, Int32 paramValue);

		/// <summary>
		/// The key is passed as a byte array with no length argument.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_SetCryptKey(Byte[] key);



		/// <summary>
		/// The string is returned as IntPtr so the marshaller does not try to free native memory,
		/// which it would do for a string return type. Callers read the text with a
		/// Marshal.PtrToString method.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern IntPtr IEngine_GetErrorMsg(Int32 code);

		/// <summary>
		/// As with IEngine_GetErrorMsg, the pointer is native-owned text that is read, not freed,
		/// on this side.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern IntPtr IEngine_GetProductString();

		[DllImport(DLL_NAME)]
		public static extern Int32 IEngine_GetUserLimit(out Int32 userLimit);

		/// <summary>
		/// This returns a pointer and also reports a code through ref err, so the caller's initial
		/// err value is sent in as well.
		/// </summary>
		[DllImport(DLL_NAME)]
		public static extern IntPtr  IEngine_GetServiceState(ref Int32 err);

        [DllImport(DLL_NAME)]
        public static extern Int32 IEngine_SetLogFile(Byte[] filename);

        /// <summary>
        /// The hardware ID is written to a caller-supplied buffer, and length is updated by
        /// reference.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern Int32 IEngine_GetHardwareId(IntPtr hwId, ref Int32 length);

        /// <summary>
        /// Two of the text buffers come with ref lengths, but licFileLocation has none. The limits
        /// come back as out Int32 values, and the expiry date comes back as three separate Int32
        /// values.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern Int32 IEngine_GetLicenseInformation(IntPtr hwId, ref Int32 hwIdLength, IntPtr clientId, ref Int32 clientIdLength, out Int32 userLimit, out Int32 clientLimit, out Int32 expYear, out Int32 expMonth, out Int32 expDay, IntPtr licFileLocation);

        /// <summary>
        /// key is input bytes, while value is an [Out] buffer whose size travels through
        /// valueLength.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern Int32 IEngine_GetLicenseValue(Byte[] key, [Out]Byte[] value, ref Int32 valueLength);

        /// <summary>
        /// The four dpi values are passed as separate Int32 arguments together with a single image
        /// buffer.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern Int32 IEngine_AddMultiScaleFingerprint(IntPtr user, FingerPosition fingerPosition, byte[] fingerprintImage, Int32 imgSize, Int32 dpi1, Int32 dpi2, Int32 dpi3, Int32 dpi4);

        /// <summary>
        /// minutiaePoints has no [Out], so a non-blittable Minutiae element type would be copied
        /// into native code only. minutiaeCount gives its length, and imageMask is a separate byte
        /// array.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern Int32 IEngine_AddFingerprintWithMinutiaePoints(IntPtr user, FingerPosition fingerPosition, byte[] fingerprintImage, Int32 imgSize, byte[] imageMask, Minutiae[] minutiaePoints, Int32 minutiaeCount);

        [DllImport(DLL_NAME)]
        public static extern Int32 IEngine_SetFingerprintWithMinutiaePoints(IntPtr user, int index, FingerPosition fingerPosition, byte[] image, Int32 imgSize, byte[] imageMask, Minutiae[] minutiaePoints, Int32 minutiaeCount);



        /// <summary>
        /// This is the RAW form of the call above: width and height replace imgSize, and the mask
        /// and forced minutiae work the same way.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern Int32 IEngine_AddFingerprintRAWWithMinutiaePoints(IntPtr user, FingerPosition position, Byte[] rawImage, Int32 width, Int32 height, byte[] imageMask, Minutiae[] forcedMinutiae, Int32 minutiaeCount);

        [DllImport(DLL_NAME)]
        public static extern Int32 IEngine_SetFingerprintRAWWithMinutiaePoints(IntPtr user, Int32 index, FingerPosition position, Byte[] rawImage, Int32 width, Int32 height, Byte[] imageMask, Minutiae[] minutiaePoints, Int32 minutiaeCount);



        /// <summary>
        /// ptr is passed as a raw address. If it points to managed memory, that memory must be
        /// pinned, and nothing here keeps it alive after the call returns.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern Int32 IEngine_SetPtrParameter(Fenlaza.IDKit.Enums.IEngineInternalConfig config, IntPtr ptr);


        /// <summary>
        /// These reload calls take no arguments and report only a status code.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern Int32 IEngine_ReloadLicense();

        [DllImport(DLL_NAME)]
        public static extern Int32 IEngine_ReloadConfig();

        /// <summary>
        /// accessMode is ref, so the caller's initial value is also sent to the native side.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern Int32 IEngine_GetAccessMode(ref Int32 accessMode);
    }
}
