/*
 * Groups the records for face results. ResponseFace reports a user id, a success flag, quality
 * scores and an array of errors, and each error carries a code, a message and an info block with a
 * matching user id. ResponseFaceRead holds an array of per-image items, each with an id, a
 * timestamp, an image string and an error. ResponseUserListImage pairs image id and timestamp
 * items with a separate array of user ids.
 */
namespace MiveMex.Model.ControlId
{
    public class ResponseFace
    {
        public int user_id { get; set; }

        public ResponseFaceScore scores { get; set; }

        public bool success { get; set; }

        public ResponseFaceError[] errors { get; set; }
    }


    /// <summary>
    /// Quality scores the device gave the face image.
    /// </summary>
    public class ResponseFaceScore
    {
        public int bounds_width { get; set; }
        public int horizontal_center_offset { get; set; }
        public int vertical_center_offset { get; set; }
        public int center_pose_quality { get; set; }
        public int sharpness_quality { get; set; }
    }

    public class ResponseFaceError
    {
        public int code { get; set; }

        public string message { get; set; }

        public ResponseFaceErrorInfo info { get; set; }
    }

    public class ResponseFaceErrorInfo
    {
        public long match_user_id { get; set; }
    }


    public class ResponseFaceRead
    {
        public ResponseFaceReadItem[] user_images { get; set; }
    }

    public class ResponseFaceReadItem
    {
        public long id { get; set; }
        public int timestamp { get; set; }

        public string image { get; set; }

        public ResponseFaceError error { get; set; }
    }

    public class ResponseFaceReadImage: ResponseFaceReadItem
    {
        public int timestamp { get; set; }

        public string image { get; set; }
    }

    public class ResponseFaceReadError : ResponseFaceReadItem
    {
        public ResponseFaceError error { get; set; }
    }

    

    public class ResponseUserListImage
    {
        public ResponseUserListImageItem[] image_info { get; set; }
        /// <summary>
        /// Kept apart from image_info, so nothing in this type ties an entry in one array to an
        /// entry in the other.
        /// </summary>
        public long[] user_ids { get; set; }
    }

    public class ResponseUserListImageItem
    {
        public long id { get; set; }
        public long timestamp { get; set; }
    }
}
