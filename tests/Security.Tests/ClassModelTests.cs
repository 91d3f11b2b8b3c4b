using System;
using System.Linq;
using RepositoryAccess;
using TemplateProcessing;
using Xunit;

namespace Security.Tests {
    public class ClassModelTests {
        [Fact]
        public void ClassesAreTheModelTypesAndOnlyDescribedPropertiesAreGiven() {
            Assert.Equal(new[] { typeof(EAPackage), typeof(EAElement) }, ClassModel.Classes);
            Assert.Equal(new[] { "Name", "GUID", "Packages", "Elements", "Element" }, ClassModel.GetProperties(typeof(EAPackage)).Select(p => p.Name));
            Assert.Equal(new[] { "Name", "Elements" }, ClassModel.GetProperties(typeof(EAElement)).Select(p => p.Name));
            Assert.Throws<ArgumentException>(() => ClassModel.GetProperties(typeof(string)));
        }
    }
}
