/*
 * Runs a batch of petitions in one transaction on the PostgreSQL connection string named by
 * connectTo. Type 1 petitions become inserts into their table. Any other type calls the database
 * function named by the script item and passes the remaining items as named parameters. Npgsql
 * errors stop the batch and are added to errores instead of being thrown, so callers must check
 * errores after Execute.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using global.helper.Api;
using Npgsql;

namespace domain.client.Helper
{
    public class ClientRequest
    {
        public class Petition
        {
            public class ItemAction
            {
                public string name;
            }

            public class ItemPetition
            {
                public string name;
                public object value;
                public ItemAction action;
            }

            public int type;
            public string table;
            public List<ItemPetition> items;

            public Petition(params (string name, object value)[] items)
            {
                // type stays 0 here, so a petition calls a function unless the caller sets type to
                // 1.
                this.items = items.Select(i => new ItemPetition() { name = i.name, value = i.value }).ToList();
            }
        }

        public string connectTo = "SRVSQL";
        public List<Petition> petitions = new List<Petition>();
        public List<ErrorResult.Error> errores = new List<ErrorResult.Error>();

        public List<ClientResponse> Execute()
        {
            var responses = new List<ClientResponse>();
            try
            {
                using (var connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings[connectTo].ConnectionString))
                {
                    connection.Open();
                    var transaction = connection.BeginTransaction();
                    foreach (var petition in petitions)
                    {
                        var command = new NpgsqlCommand { Connection = connection, Transaction = transaction };
                        // The script item only names the function, so it never becomes a column or
                        // a parameter.
                        var items = petition.items.Where(i => i.name != "script").ToList();
                        if (petition.type == 1)
                        {
                            foreach (var item in items.Where(i => i.action?.name == "GetNextId"))
                            {
                                // The next id is max plus one, read inside the transaction, so a
                                // max of 41 gives 42. The value is written back into the item, so
                                // both the insert and response.items carry it.
                                command.CommandText = $"select coalesce(max({item.name}), 0) + 1 from {petition.table}";
                                item.value = command.ExecuteScalar();
                            }
                            // Items empresa and linea give insert into T (empresa, linea) values
                            // (@empresa, @linea).
                            command.CommandText = $"insert into {petition.table} ({string.Join(", ", items.Select(i => i.name))}) values ({string.Join(", ", items.Select(i => "@" + i.name))})";
                        }
                        else
                        {
                            var script = petition.items.First(i => i.name == "script").value;
                            // Script f with an item id gives select * from f(id => @id).
                            command.CommandText = $"select * from {script}({string.Join(", ", items.Select(i => i.name + " => @" + i.name))})";
                        }
                        foreach (var item in items)
                            command.Parameters.AddWithValue(item.name, item.value ?? DBNull.Value);
                        // items is the petition's own list, so it includes the script item and any
                        // generated ids.
                        var response = new ClientResponse { items = petition.items };
                        // Each row becomes a dictionary keyed by column name, with DBNull mapped
                        // to null. An insert returns no rows, and a duplicate column name makes
                        // ToDictionary throw.
                        using (var reader = command.ExecuteReader())
                            while (reader.Read())
                                response.rows.Add(Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName, c => reader.IsDBNull(c) ? null : reader.GetValue(c)));
                        responses.Add(response);
                    }
                    // This is reached only if every petition ran. An NpgsqlException skips the
                    // commit, and Execute returns the responses gathered so far.
                    transaction.Commit();
                }
            }
            catch (NpgsqlException ex)
            {
                errores.Add(new ErrorResult.Error { origin = connectTo, message = ex.Message });
            }
            return responses;
        }
    }

    public class ClientResponse
    {
        public List<ClientRequest.Petition.ItemPetition> items;
        public List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
    }
}
