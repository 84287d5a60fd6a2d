/*
 * Holds a picture for a pin with file name, size and content.
 */
namespace IntegradorVDSControlIdService
{
    public class UserPic
    {
        public string Pin { get; set; }

        public string FileName { get; set; }

        public int Size { get; set; }

        public string Content { get; set; }

        public override string ToString()
        {
            // The file name written is Pin plus ".jpg" and ignores FileName: Pin "7" gives
            // "filename=7.jpg".
            return "pin=" + Pin + "\t" + "filename=" + Pin+".jpg" + "\t" + "size=" + Size + "\t" + "content=" + Content;
        }

        public UserPic() { }
    }
}
