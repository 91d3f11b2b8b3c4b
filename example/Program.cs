using System;
using System.Collections.Generic;
using System.Data;
using LicenseKeyManagement;
using Mono.Data.Sqlite;
using RepositoryAccess;
using TemplateProcessing;

namespace Example {
    /// <summary>
    /// Generates a document from a Liquid template over a small model, as a caller of the
    /// libraries does: Example &lt;template&gt; &lt;document&gt; [&lt;productid&gt; &lt;customerid&gt; &lt;licensekey&gt;]
    /// </summary>
    public static class Program {
        public static int Main(string[] args) {
            if (args.Length != 2 && args.Length != 5) {
                Console.Error.WriteLine("Usage: Example <template> <document> [<productid> <customerid> <licensekey>]");
                return 2;
            }

            if (args.Length == 5) {
                try {
                    LicenseKeyEngine.StoreLicenseKey(args[2], args[3], args[4]);
                }
                catch (Exception e) when (e is LicenseKeyException || e is ArgumentException) {
                    Console.WriteLine("The licence key was not stored: " + e.Message);
                    Console.WriteLine("Offline key request:");
                    Console.WriteLine(LicenseKeyEngine.GetLicenseKeyRequest(args[2], args[3]));
                    return 1;
                }
            }

            // A model with one package holding two elements, one of them with a nested element.
            EA.Package model = (EA.Package)new EA.Repository().Models.AddNew("Shop", "");
            EA.Package package = (EA.Package)model.Packages.AddNew("Ordering", "Package");
            EA.Element order = (EA.Element)package.Elements.AddNew("Order", "Class");
            EA.Element orderLine = (EA.Element)order.Elements.AddNew("OrderLine", "Class");
            EA.Element delivery = (EA.Element)package.Elements.AddNew("Delivery & Return", "Requirement");

            List<EAPackage> models = new List<EAPackage> { new EAPackage(model) };

            TemplateProcessingOptions options = new TemplateProcessingOptions();
            options.EscapeSequences.Rows.Add("<", "&lt;");
            options.EscapeSequences.Rows.Add(">", "&gt;");
            options.EscapeSequences.Rows.Add("&", "&amp;");

            using (SqliteConnection connection = new SqliteConnection("Data Source=:memory:")) {
                connection.Open();
                new SqliteCommand("CREATE TABLE t_object (Name TEXT, Object_Type TEXT)", connection).ExecuteNonQuery();

                foreach (EA.Element element in new[] { order, orderLine, delivery }) {
                    SqliteCommand insert = new SqliteCommand("INSERT INTO t_object (Name, Object_Type) VALUES (@name, @type)", connection);
                    insert.Parameters.AddWithValue("@name", element.Name);
                    insert.Parameters.AddWithValue("@type", element.Type);
                    insert.ExecuteNonQuery();
                }

                TemplateProcessor.ExecuteSQLStatement executeSQLStatement = (string statement, out DataTable table) => {
                    table = new DataTable();
                    new SqliteDataAdapter(statement, connection).Fill(table);
                };

                try {
                    new LiquidTemplateProcessor().GenerateDocument(args[0], args[1], models[0].Packages[0], models, executeSQLStatement, options);
                }
                catch (Exception e) when (e is LicenseKeyException || e is TemplateProcessingException) {
                    Console.WriteLine(e.Message);
                    return 1;
                }
            }

            Console.WriteLine("Wrote " + args[1] + ".");
            return 0;
        }
    }
}
