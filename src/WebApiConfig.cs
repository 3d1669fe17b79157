/*
 * Configures Web API with global CORS for any origin, header and method, then maps attribute
 * routes and two conventional routes.
 */
using System.Net.Http.Headers;
using System.Web.Http;
using System.Web.Http.Cors;


namespace services.mvc.api
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {

            var cors = new EnableCorsAttribute("*", "*", "*");
            config.EnableCors(cors);

            // Web API routes
            config.MapHttpAttributeRoutes();

            // Attribute routes are mapped before these. The two templates differ only in prefix,
            // so a controller reached by convention answers equally at api/X and v1/X, with id
            // optional.
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );

            config.Routes.MapHttpRoute(
                name: "DefaultApiV1",
                routeTemplate: "v1/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
        }
    }
}
