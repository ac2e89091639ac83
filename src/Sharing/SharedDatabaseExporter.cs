/*
 * Publishes this computer's shared package definitions to a common folder as one XML file named
 * after the machine, which the importer on other computers reads. Nothing happens when the folder
 * from the sharing settings does not exist. The file is removed when no package is shared, and
 * rewritten only when its text differs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using QuabeNix.Data;
using QuabeNix.Sharing;

namespace QuabeNix.ZALVOTODeploy.Sharing
{
    /// <summary>
    /// Writes each shared package's Name and Definition (its PackageDefinitions row joined to its
    /// PackageSteps rows, as XML) to "MACHINE.xml" in the folder, when they change.
    /// </summary>
    public sealed class SharedDatabaseExporter
    {
        public void Export()
        {
            var folder = SharingSettings.Current.Path;
            if (!Directory.Exists(folder))
            {
                return;
            }
            var file = Path.Combine(folder, Environment.MachineName + ".xml");
            using (var connection = DatabaseManager.Current.Connect())
            {
                // Definition starts as an empty string column so that each row can take its nested
                // XML text below.
                var packages = connection.Query("select Name, PackageDefinitionId, '' as Definition from Packages where IsShared = 1 order by Name");
                // Each package's definition and its steps, ordered by Position, become one XML
                // string; the left join keeps a definition that has no steps.
                foreach (var package in packages)
                {
                    package["Definition"] = ToXml(connection.Query("select * from PackageDefinitions left join PackageSteps using (PackageDefinitionId) where PackageDefinitionId = @0 order by Position", package["PackageDefinitionId"]), "Definition");
                }
                var xml = ToXml(packages, "Package");
                if (xml.IsEmpty())
                {
                    // With no shared packages the old file is removed; File.Delete does not throw
                    // when the file is absent.
                    File.Delete(file);
                }
                else if (!File.Exists(file) || File.ReadAllText(file) != xml)
                {
                    // Written only when the text changed, so the file's write time, which the
                    // importer compares, otherwise stays the same.
                    File.WriteAllText(file, xml);
                }
            }
        }

        private static string ToXml(List<DataRow> rows, string name)
        {
            if (rows.IsEmpty())
            {
                return "";
            }
            // The table name becomes the element name that WriteXml uses for each row.
            rows[0].Table.TableName = name;
            using (var writer = new StringWriter())
            {
                rows[0].Table.WriteXml(writer);
                return writer.ToString();
            }
        }
    }
}
