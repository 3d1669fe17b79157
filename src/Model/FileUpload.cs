/*
 * Holds a file's name and length plus a token made from the first 35 characters of a new GUID.
 */
using System;
using System.Web;

namespace services.mvc.api.Model
{
    public class FileUpload
    {
        public string token = Guid.NewGuid().ToString().Substring(0, 35);

        public string nameFile = "";

        public double length = 0;
    }
}
