// Stand-in for the Aspose.Words document tree: Node, CompositeNode and NodeCollection, and the nodes a plain
// document is made of (Section, Body, Paragraph, Run) with the font and paragraph formats the builder sets.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Aspose.Words
{
    public abstract class Node
    {
        public CompositeNode ParentNode { get; internal set; }

        /// <summary>Takes the node out of its parent.</summary>
        public void Remove()
        {
            ParentNode?.RemoveChild(this);
        }

        /// <summary>The text of the node and the nodes in it.</summary>
        public abstract string GetText();
    }

    public abstract class CompositeNode : Node
    {
        private readonly List<Node> children = new List<Node>();

        protected CompositeNode()
        {
            ChildNodes = new NodeCollection(children);
        }

        public NodeCollection ChildNodes { get; }

        public Node FirstChild => children.FirstOrDefault();

        public Node LastChild => children.LastOrDefault();

        /// <summary>Adds the node as the last child, taking it out of the parent it had.</summary>
        public Node AppendChild(Node newChild)
        {
            newChild.Remove();
            children.Add(newChild);
            newChild.ParentNode = this;
            return newChild;
        }

        /// <summary>Adds the node before a child of this node (at the end when refChild is null).</summary>
        public Node InsertBefore(Node newChild, Node refChild)
        {
            if (refChild == null)
            {
                return AppendChild(newChild);
            }
            newChild.Remove();
            children.Insert(children.IndexOf(refChild), newChild);
            newChild.ParentNode = this;
            return newChild;
        }

        public Node RemoveChild(Node oldChild)
        {
            if (children.Remove(oldChild))
            {
                oldChild.ParentNode = null;
            }
            return oldChild;
        }

        public override string GetText()
        {
            var text = new StringBuilder();
            foreach (var child in children)
            {
                text.Append(child.GetText());
            }
            return text.ToString();
        }

        internal IEnumerable<T> Children<T>() where T : Node => children.OfType<T>();
    }

    public class NodeCollection : IEnumerable<Node>
    {
        private readonly List<Node> nodes;

        internal NodeCollection(List<Node> nodes)
        {
            this.nodes = nodes;
        }

        public int Count => nodes.Count;

        public Node this[int index] => nodes[index];

        public IEnumerator<Node> GetEnumerator() => nodes.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Section : CompositeNode
    {
        public Section()
        {
            AppendChild(new Body());
        }

        public Body Body => Children<Body>().FirstOrDefault();
    }

    public class Body : CompositeNode
    {
    }

    public enum ParagraphAlignment
    {
        Left,
        Center,
        Right,
        Justify,
    }

    public class ParagraphFormat
    {
        public ParagraphAlignment Alignment { get; set; }
    }

    public class Font
    {
        public bool Bold { get; set; }

        public bool Italic { get; set; }

        /// <summary>The size in points; 0 keeps the document's default size.</summary>
        public double Size { get; set; }

        /// <summary>The font name; null keeps the document's default font.</summary>
        public string Name { get; set; }

        internal Font Clone() => (Font)MemberwiseClone();
    }

    public class Paragraph : CompositeNode
    {
        public Paragraph()
        {
            ParagraphFormat = new ParagraphFormat();
        }

        public ParagraphFormat ParagraphFormat { get; }

        public override string GetText() => base.GetText() + "\r";
    }

    public class Run : Node
    {
        public Run(string text)
        {
            Text = text;
            Font = new Font();
        }

        public string Text { get; set; }

        public Font Font { get; internal set; }

        public override string GetText() => Text;
    }
}
