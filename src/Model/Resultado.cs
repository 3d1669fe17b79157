/*
 * Wraps any payload in an object whose only field is data.
 */
namespace services.mvc.api.Model
{
    public class Resultado<T>
    {
        public T data;

        public Resultado(T data)
        {
            this.data = data;
        }
    }
}
