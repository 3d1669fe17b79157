/*
 * Nests Integracion1, the shape into which the Integracion endpoint deserializes its JSON body.
 */
using System;
using System.Web;

namespace services.mvc.api.Model
{
    public class Balance
    {
        public class Integracion1
        {
            public string token = Guid.NewGuid().ToString().Substring(0, 35);

            public string data = "";

            public string codRef = "";
        }
    }
}
