/*
 * Holds a file name and its Base64 content. Filename defaults to empty and Base64 to null.
 */
using System.Web;

namespace services.mvc.api.Model
{
    public class Base64Upload
    {
        public string Filename { get => filename; set => filename = value; }
        public string Base64 { get => base64; set => base64 = value; }
        private string filename = "";
        private string base64 = null;
    }
}
