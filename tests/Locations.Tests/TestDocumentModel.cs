using System;
using System.Xml;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;

namespace Locations.Tests
{
    /// <summary>
    /// A sheet definition of the test, found by the document model through its export.
    /// </summary>
    [SerializationName("testSheetDefinition", typeof(ISheetDefinition))]
    public sealed class TestSheetDefinition : SheetDefinition<TestPart>
    {
        public override string ElementName => "testSheetDefinition";

        public override ISheetDefinition DeepClone() => throw new NotSupportedException();

        public void Add(TestPart part) => AddPart(part.Location, part);

        public override void ReadXml(XmlReader reader)
        {
            base.ReadXml(reader);
            reader.MoveToContent();
            reader.ReadEndElement();
        }
    }

    /// <summary>
    /// A part of the test, found by the document model through its export.
    /// </summary>
    [SerializationName("testPart", typeof(Part))]
    public sealed class TestPart : Part
    {
        public TestPart()
        {
        }

        public TestPart(Location location) : base(location)
        {
        }

        public override string ElementName => "testPart";

        protected override Part DeepCloneInternal() => new TestPart(Location.DeepClone());

        public override void ReadXml(XmlReader reader)
        {
            base.ReadXml(reader);
            reader.MoveToContent();
            reader.ReadEndElement();
        }
    }
}
