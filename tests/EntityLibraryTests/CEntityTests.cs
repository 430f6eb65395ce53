/*
 * Tests how entities are found by name and how ComposeXml places a new node next to a request.
 * Composer is a minimal entity whose ComposeXml inserts an empty Added element before or after the
 * node it gets, as its Before field says, and the theory compares the whole resulting document.
 */
using System;
using System.Xml;
using EntityLibrary;
using Xunit;

namespace EntityLibraryTests.Entitys
{
    /// <summary>
    /// Entity that puts an Added node beside the request node
    /// </summary>
    public class Composer : CEntityFactory
    {
        /// <summary>
        /// Set per test row: true inserts before the node, false after it.
        /// </summary>
        public bool Before;
        public override void ComposeXml(XmlNode node)
        {
            this.InsertXmlNode(node.OwnerDocument.CreateElement("Added"), node, this.Before ? InsertPosition.InsertBefore : InsertPosition.InsertAfter);
        }
    }

    public class CEntityTests
    {
        [Fact]
        public void CreateEntityFindsClassByPrefixAndNameCaseIgnored()
        {
            CEntityFactory first = CEntityUtils.CreateEntity("EntityLibraryTests.Entitys", "composer");
            Assert.IsType<Composer>(first);
            // Each call returns a new instance, not a shared one.
            Assert.NotSame(first, CEntityUtils.CreateEntity("EntityLibraryTests.Entitys", "Composer"));
            Assert.IsType<BusinessEntitys.Entitys.Users>(CEntityUtils.CreateEntity(string.Empty, "USERS"));
            // A name with no matching class throws TypeLoadException.
            Assert.Throws<TypeLoadException>(() => CEntityUtils.CreateEntity(string.Empty, "Nobody"));
        }

        [Theory]
        [InlineData(true, "<Users Id=\"1\" />", "<Users><Added /><Users Id=\"1\" /></Users>")]
        [InlineData(false, "<Users Id=\"1\" />", "<Users><Users Id=\"1\" /><Added /></Users>")]
        [InlineData(false, "<Users Id=\"1\"><Item /></Users>", "<Users><Users Id=\"1\"><Item /></Users><Added /></Users>")]
        [InlineData(true, "<Request><Users Id=\"1\" /></Request>", "<Request><Added /><Users Id=\"1\" /></Request>")]
        [InlineData(false, "<Request><Users Id=\"1\" /></Request>", "<Request><Users Id=\"1\" /><Added /></Request>")]
        public void ComposeXmlPutsTheNewNodeBesideTheRequestNode(bool before, string xml, string expected)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            // //Users finds the first Users element, which is the root in the first three rows;
            // those rows expect the root to end up inside a new element of its own name, as a
            // document holds a single root.
            new Composer { Before = before }.ComposeXml(doc.SelectSingleNode("//Users"));
            Assert.Equal(expected, doc.OuterXml);
        }
    }
}
