using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using ElvaVio.Common;
using Xunit;

namespace Common.Tests
{
    public class XmlAndIdentityTests
    {
        /// <summary>
        /// ReadXml must move past its own element with Skip, or GetCollection would not reach the
        /// next item.
        /// </summary>
        public sealed class Item : IXmlSerializable
        {
            public int Value { get; set; }

            public XmlSchema GetSchema() => null;

            public void ReadXml(XmlReader reader)
            {
                this.Value = reader.GetAttributeValue<int>("value");
                reader.Skip();
            }

            public void WriteXml(XmlWriter writer) => writer.WriteAttributeString("value", XmlConvert.ToString(this.Value));
        }

        [Fact]
        public void XElementValues_ParseByType_AndFailWithXmlFormatException()
        {
            // visible='1' must read as true, and type='warning' must match the Warning member
            // despite the case difference.
            var element = XElement.Parse("<part count='3' visible='1' type='warning' empty='' bad='x' />");

            element.AssertName("part");
            Assert.Equal(3, element.GetAttributeValue<int>("count"));
            Assert.True(element.GetAttributeValue<bool>("visible"));
            Assert.Equal(ResultMessageType.Warning, element.GetAttributeValue<ResultMessageType>("type"));
            // The default applies only when the attribute is absent. The nullable form gives null
            // instead.
            Assert.Equal(9, element.GetAttributeValue("missing", 9));
            Assert.Null(element.GetNullableAttributeValue<int>("missing"));

            Assert.Throws<XmlFormatException>(() => element.AssertName("sheet"));
            // Missing, empty and unparsable values all raise XmlFormatException.
            Assert.Throws<XmlFormatException>(() => element.GetAttributeValue<int>("missing"));
            Assert.Throws<XmlFormatException>(() => element.GetAttributeValue<int>("empty"));
            Assert.Throws<XmlFormatException>(() => element.GetAttributeValue<int>("bad"));
        }

        [Fact]
        public void SerializableItems_RoundTripThroughWriteEnumerableAndGetCollection()
        {
            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("root");
                writer.WriteEnumerable(new[] { new Item { Value = 1 }, new Item { Value = 2 } }, "items", "item");
                writer.WriteEnumerable(new Item[0], "none", "item");
                writer.WriteEndElement();
            }

            Assert.Equal("<root><items><item value=\"1\" /><item value=\"2\" /></items><none /></root>", text.ToString());

            using (var reader = XmlReader.Create(new StringReader(text.ToString())))
            {
                reader.ReadStartElement("root");
                Assert.Equal(new[] { 1, 2 }, reader.GetCollection<Item>("item").Select(i => i.Value).ToArray());
                Assert.Empty(reader.GetCollection<Item>("item").ToArray());
            }

            using (var reader = XmlReader.Create(new StringReader("<item value=\"7\" />")))
            {
                reader.MoveToContent();
                Assert.Equal(7, reader.ToObject(() => new Item()).Value);
            }
        }

        /// <summary>
        /// XmlUri lets XmlSerializer write the Uri as the element's text.
        /// </summary>
        public class Output
        {
            [XmlElement("url")]
            public XmlUri Uri { get; set; }
        }

        [Fact]
        public void XmlUri_IsReadAndWrittenAsElementText()
        {
            var serializer = new XmlSerializer(typeof(Output));
            var text = new StringWriter();
            serializer.Serialize(text, new Output { Uri = new XmlUri(new Uri("https://localhost/sheet?id=1")) });
            Assert.Contains("<url>https://localhost/sheet?id=1</url>", text.ToString());

            var read = (Output)serializer.Deserialize(new StringReader(text.ToString()));
            Assert.Equal(new Uri("https://localhost/sheet?id=1"), read.Uri.Uri);

            var bad = "<Output><url>http://[bad</url></Output>";
            // XmlSerializer wraps a failure inside the type's reading in
            // InvalidOperationException. The XmlFormatException is the inner exception.
            var ex = Assert.Throws<InvalidOperationException>(() => serializer.Deserialize(new StringReader(bad)));
            Assert.IsType<XmlFormatException>(ex.InnerException);
        }

        /// <summary>
        /// HashCalls shows how often the base class asks for the hash.
        /// </summary>
        private sealed class CompanyIdentity : Identity
        {
            public CompanyIdentity(int id) { this.Id = id; }

            public int Id { get; }

            public int HashCalls { get; private set; }

            public override bool Equals(Identity other) => other is CompanyIdentity company && company.Id == this.Id;

            public override XElement ToXml() => new XElement("company", new XAttribute("id", this.Id));

            protected override int GetHashCodeInternal() { this.HashCalls++; return this.Id; }
        }

        [Fact]
        public void Instances_CompareByIdentityNameAndTimeout_AndFormATree()
        {
            // Equality uses the identity, the case-sensitive name and SessionTimeout. The third
            // constructor argument is not part of it.
            var parent = new Instance(new CompanyIdentity(1), "Group", true);
            var child = new Instance(new CompanyIdentity(2), "Subsidiary");
            parent.AddChild(child);

            Assert.Same(child, parent.Children.Single());
            Assert.True(parent == new Instance(new CompanyIdentity(1), "Group", false));
            Assert.False(parent == new Instance(new CompanyIdentity(1), "group"));
            Assert.Equal(parent.GetHashCode(), new Instance(new CompanyIdentity(1), "Group").GetHashCode());

            var other = new Instance(new CompanyIdentity(1), "Group") { SessionTimeout = TimeSpan.FromMinutes(5) };
            Assert.NotEqual(parent, other);

            // The empty name is checked before the identity, so a null identity still gives
            // ArgumentException here.
            Assert.Throws<ArgumentException>(() => new Instance(null, ""));
            Assert.Throws<ArgumentNullException>(() => new Instance(null, "Name"));
        }

        [Fact]
        public void Identity_ComparesThroughTheDerivedEquals_AndCachesItsHash()
        {
            var identity = new CompanyIdentity(4);
            Identity none = null;

            Assert.True(identity == new CompanyIdentity(4));
            Assert.True(identity != new CompanyIdentity(5));
            Assert.False(identity == none);
            Assert.True(none == (Identity)null);
            Assert.False(identity.Equals("4"));

            identity.GetHashCode();
            identity.GetHashCode();
            // The hash is computed once and cached, so the state it is built from must not change
            // afterwards.
            Assert.Equal(1, identity.HashCalls);
        }
    }
}
