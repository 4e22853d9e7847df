/*
 * Tests a generic collection that raises events around adds and removals, and a static reader that
 * pulls typed values from XML attributes and child elements. The collection tests record events by
 * subscribing list Add methods as handlers. The XML tests load documents from a temp file or from
 * memory, then check conversions and the failures on missing or malformed values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Elrivia.Collections;
using Elrivia.Xml;
using Xunit;

namespace Tests.Shell
{
    public class CollectionsAndXmlTests
    {
        [Fact]
        public void BasicCollectionRaisesEventsAndLooksUpItems()
        {
            var collection = new BasicCollection<string>();
            var added = new List<string>();
            var removed = new List<string>();
            collection.Added += added.Add;
            collection.Removed += removed.Add;

            collection.Add("a");
            collection.Add("b");
            collection.Remove("a");

            Assert.Equal(new[] { "a", "b" }, added);
            Assert.Equal(new[] { "a" }, removed);
            Assert.Equal(1, collection.Count);
            Assert.True(collection.Includes("b"));
            // After "a" is removed, "b" shifts down to index 0, and the removed item gives -1.
            Assert.Equal(0, collection.IndexOf("b"));
            Assert.Equal(-1, collection.IndexOf("a"));
        }

        [Fact]
        public void BasicCollectionBeforeAddedHandlerRefusesItem()
        {
            var collection = new BasicCollection<int>();
            bool addedRaised = false;
            collection.BeforeAdded += item => { if (item < 0) throw new ArgumentException("negative"); };
            collection.Added += item => addedRaised = true;

            // The BeforeAdded handler throws for -1, which aborts the add, so nothing is stored
            // and Added is never raised.
            Assert.Throws<ArgumentException>(() => collection.Add(-1));
            Assert.Equal(0, collection.Count);
            Assert.False(addedRaised);
        }

        [Fact]
        public void NodeReaderReadsFileAndReportsMalformedValue()
        {
            // A GUID-based name keeps separate runs from colliding, and the finally block deletes
            // the file.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            System.IO.File.WriteAllText(path, "<drive name=\"E2\" size=\"4\"><address>0x1F</address><speed>fast</speed><item/><item/></drive>");
            try
            {
                XmlNode root = Elrivia.Xml.File.LoadDocument(path).DocumentElement;
                Assert.Equal("E2", NodeReader.GetStringAttribute(root, "name"));
                Assert.Equal(4, NodeReader.GetIntAttribute(root, "size"));
                // The address text is hex with a 0x prefix, and 0x1F reads as 31.
                Assert.Equal(31, NodeReader.GetLongFromSingleChildNode(root, "address"));
                Assert.Equal(2, NodeReader.GetMultipleChildNodes(root, "item").Count);
                Assert.Throws<NodeReader.Exception>(() => NodeReader.GetStringAttribute(root, "missing"));
                // The text "fast" is not a number, so conversion fails, and any exception type
                // satisfies this check.
                Assert.ThrowsAny<Exception>(() => NodeReader.GetLongFromSingleChildNode(root, "speed"));
            }
            finally
            {
                System.IO.File.Delete(path);
            }
        }

        [Fact]
        public void NodeReaderReadsPeriodDecimalsUnderACommaCulture()
        {
            var document = new XmlDocument();
            document.LoadXml("<scale gain=\"1.5\" offset=\"0.25\"><step>2.5</step><limit>1.75</limit></scale>");
            XmlNode root = document.DocumentElement;
            System.Globalization.CultureInfo saved = System.Globalization.CultureInfo.CurrentCulture;
            // German culture uses a comma as decimal separator, so these checks prove period
            // decimals still parse.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.Equal(1.5, NodeReader.GetDoubleAttribute(root, "gain"));
                Assert.Equal(2.5, NodeReader.GetDoubleFromSingleChildNode(root, "step"));
                // FirstChild is the step element, so reading it directly gives the same 2.5.
                Assert.Equal(2.5, NodeReader.GetDoubleFromNode(root.FirstChild));
                Assert.Equal(0.25f, NodeReader.GetFloatAttribute(root, "offset"));
                Assert.Equal(1.75f, NodeReader.GetFloatFromSingleChildNode(root, "limit"));
                Assert.Equal(1.75f, NodeReader.GetFloatFromNode(root.LastChild));
            }
            finally
            {
                // Restoring the saved culture keeps the change from leaking into other tests on
                // this thread.
                System.Globalization.CultureInfo.CurrentCulture = saved;
            }
        }
    }
}
