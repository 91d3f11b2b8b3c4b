/*
 * Holds a character-to-escape-sequence table and looks up the replacement for single characters,
 * as used by the esc filter.
 */
using LicenseKeyManagement;
using System.Data;

namespace TemplateProcessing {
    public class TemplateProcessingOptions {
        // Properties
        public DataTable EscapeSequences { get; set; }


        // Constructors
        public TemplateProcessingOptions() {
            // Create data table.
            EscapeSequences = new DataTable("EscapeSequences");

            DataColumn column;

            // Unique keeps one row per character, and a MaxLength of 4 fits the hex names such as
            // "0x09".
            column = EscapeSequences.Columns.Add("Character");
            column.DataType = typeof(string);
            column.Unique = true;
            column.AllowDBNull = false;
            column.MaxLength = 4;

            column = EscapeSequences.Columns.Add("Escape sequence");
            column.DataType = typeof(string);
            column.Unique = false;
            column.AllowDBNull = false;
            column.DefaultValue = "";
            column.MaxLength = 16;
        }


        // Methods
        public string GetEscapeSequence(char c) {
            string character;

            // Tab, LF and CR are looked up by hex name, for example '\n' by "0x0a"; every other
            // character is looked up by itself.
            switch (c) {
                case '\t':
                    character = "0x09";
                    break;

                case '\n':
                    character = "0x0a";
                    break;

                case '\r':
                    character = "0x0d";
                    break;

                default:
                    character = c.ToString();
                    break;
            }

            // When no row matches, the character is returned unchanged, so an empty table escapes
            // nothing.
            string escapeSequence = c.ToString();

            foreach(DataRow row in EscapeSequences.Rows) {
                if ((string)row["Character"] == character) {
                    escapeSequence = (string)row["Escape sequence"];
                    break;
                }
            }

            return escapeSequence;
        }
    }
}
