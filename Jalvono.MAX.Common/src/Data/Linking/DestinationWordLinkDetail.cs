/*
 * Word destination of a link, found by its MyBlockId. The copy constructor first gets a fresh MyId
 * from the base initializer, then takes the source's MyId, so copies compare equal. Clone is
 * implemented explicitly, so it runs only through an ICloneable reference; called on the class
 * type, Clone runs the base MemberwiseClone. Equals checks MyBlockId by ordinal comparison before
 * the base fields. Found matches the block id with case, and two nulls count as a match.
 */
using System;
namespace Jalvono.MAX.Common.Data.Linking
{
    [Serializable]
    public class DestinationWordLinkDetail : DestinationLinkDetailBase, System.ICloneable
    {
        public string MyBlockId;

        public DestinationWordLinkDetail()
        {
        }

        public DestinationWordLinkDetail(DestinationWordLinkDetail copy)
        {
            MyId = copy.MyId;

            MySourceLinkId = copy.MySourceLinkId;

            MyBlockId = copy.MyBlockId;

            UseDestinationFormating = copy.UseDestinationFormating;

            DateLastUpdate = copy.DateLastUpdate;

            MyStatus = copy.MyStatus;
        }

        public override bool Equals(object obj)
        {
            var a = obj as DestinationWordLinkDetail;
            if (a == null)
                return false;

            if (!string.Equals(MyBlockId, a.MyBlockId))
                return false;

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        object ICloneable.Clone()
        {
            return new DestinationWordLinkDetail(this);
        }

        public override bool Found(string name)
        {
            return string.Equals(MyBlockId, name);
        }
    }
}
