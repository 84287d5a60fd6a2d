/*
 * Pairs a user ID with an Info holding that user's name and photo strings.
 */
namespace Integrador.Controller
{
    public class UserPhoto
    {
        public string UserID { get; set; }
        public Info Info { get; set; }

    }

    public class Info
    {
        public string UserName { get; set; }
        public string[] PhotoData { get; set; }
    }

}
