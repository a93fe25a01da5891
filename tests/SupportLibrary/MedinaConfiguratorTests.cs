/*
 * Tests MedinaConfigurator.Configure on single XML elements. It returns the SqlDataHelper
 * singleton with the element's connection string, appending Max Pool Size=1000 when none is given
 * and keeping one that is. A type name in the old namespace is mapped to the current type, and a
 * type it cannot configure is rejected with InvalidConfigurationException.
 */
using System.Xml;
using SupportLibrary.Configuration;
using SupportLibrary.Data.Sql;
using Xunit;

namespace Backend.Tests.SupportLibrary
{
    public class MedinaConfiguratorTests
    {
        /// <summary>
        /// Parses the markup and returns its root element, the form that Configure takes.
        /// </summary>
        private static XmlElement Element(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        [Fact]
        public void ConfiguresSqlDataHelperConnectionStringFromItsElement()
        {
            var configured = MedinaConfigurator.Configure(Element(
                "<SqlDataHelper type=\"SupportLibrary.Data.Sql.SqlDataHelper, SupportLibrary\" connectionString=\"Server=db1;Database=wintid\" />"));

            Assert.Same(SqlDataHelper.GetInstance(), configured);
            Assert.Equal("Server=db1;Database=wintid;Max Pool Size=1000", SqlDataHelper.GetInstance().ConnectionString);
        }

        [Fact]
        public void OldNamespaceInTypeNameIsTranslated()
        {
            var configured = MedinaConfigurator.Configure(Element(
                "<SqlDataHelper type=\"Valroren.Medina.Data.Sql.SqlDataHelper, Valroren.Medina\" connectionString=\"Server=db2;Max Pool Size=50\" />"));

            Assert.IsType<SqlDataHelper>(configured);
            // Both tests configure the same singleton, so each one asserts right after its own
            // Configure call.
            Assert.Equal("Server=db2;Max Pool Size=50", SqlDataHelper.GetInstance().ConnectionString);
        }

        [Fact]
        public void TypeThatIsNotConfigurableIsRejected()
        {
            Assert.Throws<InvalidConfigurationException>(() => MedinaConfigurator.Configure(Element(
                "<Something type=\"SupportLibrary.Data.Query, SupportLibrary\" />")));
        }
    }
}
