using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using DotLiquid.Exceptions;
using LicenseKeyManagement;
using RepositoryAccess;
using TemplateProcessing;
using Xunit;

namespace Security.Tests {
    public class LiquidTemplateProcessorTests : IDisposable {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly LiquidTemplateProcessor processor = new LiquidTemplateProcessor();
        private readonly TemplateProcessingOptions options = new TemplateProcessingOptions();
        private readonly EA.Package model;
        private readonly EAPackage root;

        public LiquidTemplateProcessorTests() {
            Directory.CreateDirectory(folder);
            StoreKey(DateTime.Today.AddYears(1));

            // Model / A (E1 with E1a, E2, A1 with E3) / B, built as a caller does in EA.
            model = (EA.Package)new EA.Repository().Models.AddNew("Model", "");
            EA.Package a = (EA.Package)model.Packages.AddNew("A", "Package");
            EA.Element e1 = (EA.Element)a.Elements.AddNew("E1", "Class");
            e1.Elements.AddNew("E1a", "Class");
            a.Elements.AddNew("E2", "Class");
            ((EA.Package)a.Packages.AddNew("A1", "Package")).Elements.AddNew("E3", "Class");
            model.Packages.AddNew("B", "Package");
            root = new EAPackage(model);
        }

        public void Dispose() {
            typeof(LicenseKeyEngine).GetProperty("StoredLicenseKey").SetValue(null, null);
            Directory.Delete(folder, true);
        }

        private static void StoreKey(DateTime expiration) {
            LicenseKeyParted key = new LicenseKeyParted("product,customer," + expiration.ToString("yyyyMMdd") + ",all," + new string('0', 64) + "|00");
            typeof(LicenseKeyEngine).GetProperty("StoredLicenseKey").SetValue(null, key);
        }

        private string Template(string text) {
            string path = Path.Combine(folder, "template.liquid");
            File.WriteAllText(path, text);
            return path;
        }

        private string Document {
            get { return Path.Combine(folder, "document.txt"); }
        }

        private string Render(string text, TemplateProcessor.ExecuteSQLStatement executeSQLStatement = null) {
            processor.GenerateDocument(Template(text), Document, root, new List<EAPackage> { root }, executeSQLStatement ?? NoQuery, options);
            return File.ReadAllText(Document);
        }

        private string RenderWithoutModel(string text, Dictionary<VariableName, object> extravariables = null) {
            processor.GenerateDocument(Template(text), Document, options, extravariables);
            return File.ReadAllText(Document);
        }

        private static void NoQuery(string statement, out DataTable table) {
            throw new InvalidOperationException("no database");
        }

        [Fact]
        public void VerifyTemplateChecksSyntaxAndAnExpiredKeyStopsBothJobs() {
            processor.VerifyTemplate(Template("{% if true %}ok{% endif %}"));
            Assert.ThrowsAny<SyntaxException>(() => processor.VerifyTemplate(Template("{% if true %}ok")));

            StoreKey(DateTime.Today.AddDays(-1));
            string expired = "The license key expired on " + DateTime.Today.AddDays(-1).ToShortDateString() + ".";
            Assert.Equal(expired, Assert.Throws<LicenseKeyException>(() => processor.VerifyTemplate(Template("ok"))).Message);
            Assert.Equal(expired, Assert.Throws<LicenseKeyException>(() => Render("ok")).Message);
        }

        [Fact]
        public void ModelIsWalkedByTheFilters() {
            string text = Render(
                "{{ root_package.name }} {{ root_package.guid }}|{% for m in models %}{{ m.name }}{% endfor %}|" +
                "{% assign ps = root_package | get_packages %}{% for p in ps %}{{ p.name }},{% endfor %}|" +
                "{% assign ps = root_package | get_packages: true %}{% for p in ps %}{{ p.name }},{% endfor %}|" +
                "{% assign a = root_package.packages | first %}" +
                "{% assign es = a | get_elements %}{% for e in es %}{{ e.name }},{% endfor %}|" +
                "{% assign es = a | get_elements: true %}{% for e in es %}{{ e.name }},{% endfor %}|" +
                "{% assign e1 = a.elements | first %}{% assign es = e1 | get_elements %}{% for e in es %}{{ e.name }},{% endfor %}|" +
                "{% assign e1a = e1.elements | first %}{% assign ps = e1a | get_parents %}{% for p in ps %}{{ p.name }},{% endfor %}|" +
                "{% assign ps = root_package | get_parents %}{{ ps.size }}");

            Assert.Equal("Model " + model.PackageGUID + "|Model|A,A1,B,|Model,A,A1,B,|E1,E1a,E2,|A,E1,E1a,E2,|E1a,|Model,A,E1,|0", text);
        }

        [Fact]
        public void SqlQueryHandsTheStatementToTheDelegate() {
            string received = null;
            string text = Render(
                "{% assign t = 'SELECT Name, Object_Type FROM t_object' | sql_query %}{{ t.column_names | join: ',' }}|" +
                "{% for r in t.rows %}{{ r.column_values | join: ',' }};{% endfor %}",
                (string statement, out DataTable table) => {
                    received = statement;
                    table = new DataTable();
                    table.Columns.Add("Name");
                    table.Columns.Add("Object_Type");
                    table.Rows.Add("E1", "Class");
                    table.Rows.Add("E2", "Note");
                });

            Assert.Equal("SELECT Name, Object_Type FROM t_object", received);
            Assert.Equal("Name,Object_Type|E1,Class;E2,Note;", text);
            Assert.Throws<TemplateProcessingException>(() => Render("{{ 'SELECT 1' | sql_query }}"));
        }

        [Fact]
        public void ExtraVariablesServeSeveralDocuments() {
            Dictionary<VariableName, object> extravariables = new Dictionary<VariableName, object> { { VariableName.profile_path, "p" } };

            for (int i = 0; i < 2; i++) {
                processor.GenerateDocument(Template("{{ profile_path }}|{{ root_package.name }}"), Document, root, new List<EAPackage> { root }, NoQuery, options, extravariables);
                Assert.Equal("p|Model", File.ReadAllText(Document));
            }

            Assert.Single(extravariables);
        }

        [Fact]
        public void EscUsesTheEscapeTable() {
            options.EscapeSequences.Rows.Add("<", "&lt;");
            options.EscapeSequences.Rows.Add("0x09", "\\t");
            options.EscapeSequences.Rows.Add("0x0a", "\\n");
            options.EscapeSequences.Rows.Add("0x0d", "\\r");

            Assert.Equal("a&lt;b\\tc\\r\\nd", Render("{% capture t %}a<b\tc\r\nd{% endcapture %}{{ t | esc }}"));
        }

        [Fact]
        public void ArrayAndPathFilters() {
            Assert.Equal("x,y|x,y,z|x,y",
                Render("{% assign a = 'x,y' | split: ',' %}{% assign b = a | push: 'z' %}{% assign c = b | pop %}" +
                       "{{ a | join: ',' }}|{{ b | join: ',' }}|{{ c | join: ',' }}"));
            Assert.Equal("aGk=|c.txt|c|/a/b",
                Render("{{ 'aGk=' | base64_decode | base64_encode }}|{{ '/a/b/c.txt' | get_file_name }}|" +
                       "{{ '/a/b/c.txt' | get_file_name_without_extension }}|{{ '/a/b/c.txt' | get_directory_name }}"));
            Assert.Throws<TemplateProcessingException>(() => Render("{{ '!!' | base64_decode }}"));
        }

        [Fact]
        public void WriteAllTextWritesBesideTheDocumentOnly() {
            Assert.Equal("", Render("{{ 'hello' | write_all_text: 'side.txt' }}"));
            Assert.Equal("hello", File.ReadAllText(Path.Combine(folder, "side.txt")));
            Assert.Throws<TemplateProcessingException>(() => Render("{{ 'hello' | write_all_text: 'sub/side.txt' }}"));
        }

        [Fact]
        public void DocumentWithoutModelGetsPathsAndOptions() {
            options.EscapeSequences.Rows.Add("&", "&amp;");
            string template = Template("");

            Assert.Equal(template + "|" + Document + "|&amp;", RenderWithoutModel("{{ template_path }}|{{ document_path }}|{{ '&' | esc }}"));
            Assert.Equal("other", RenderWithoutModel("{{ document_path }}", new Dictionary<VariableName, object> { { VariableName.document_path, "other" } }));
        }

        [Fact]
        public void ProgressReportsTheTextAndAbortStopsTheRun() {
            StringBuilder written = new StringBuilder();
            processor.OnProgress += (sender, e) => written.Append(e.Message);
            Assert.Equal("Hello world!", RenderWithoutModel("Hello {{ 'world' }}!"));
            Assert.Equal("Hello world!", written.ToString());

            processor.OnProgress += (sender, e) => processor.RequestAbort();
            Assert.Equal("Abort requested.", Assert.Throws<TemplateProcessingException>(() => RenderWithoutModel("Hello {{ 'world' }}!")).Message);
            Assert.Equal(TemplateProcessorState.Idle, processor.State);
        }

        [Fact]
        public void ErrorsAndBadArguments() {
            Assert.IsType<FileSystemException>(Assert.Throws<TemplateProcessingException>(() => Render("{% include 'missing' %}")).InnerException);
            Assert.Throws<System.ArgumentException>(() => processor.GenerateDocument(Document, Document, options));
            Assert.Throws<ArgumentNullException>(() => processor.GenerateDocument(Template("ok"), Document, root, new List<EAPackage> { root }, null, options));
        }
    }
}
