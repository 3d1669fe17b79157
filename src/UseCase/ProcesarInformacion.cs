/*
 * Calls the database function balance_procesar_integracion for one id on the SRVSQL_MISC
 * connection and turns the first reported database error into an exception.
 */
using System;
using domain.client.Helper;

namespace usecase.balance.v1
{
    public class ProcesarInformacion
    {
        public static void ProcesarInformacionPorId(string id)
        {
            var client = new ClientRequest { connectTo = "SRVSQL_MISC" };
            client.petitions.Add(new ClientRequest.Petition(("script", "balance_procesar_integracion"), ("id", id)));
            client.Execute();
            if (client.errores.Count != 0)
                throw new Exception(client.errores[0].message);
        }
    }
}
