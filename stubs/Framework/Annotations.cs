// Stand-in for the UI framework API that the sticky-note bubble calls: annotations and their XML
// store. No released framework with this API runs here, so this is a plain replacement written
// from the component's calls. The store writes and reads real XML in a namespace of its own, and
// keeps each content element as it was given.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace System.Windows.Annotations
{
    /// <summary>
    /// An annotation; its cargos are Resources.
    /// </summary>
    public sealed class Annotation
    {
        private readonly ArrayList _cargos = new ArrayList();

        public IList Cargos
        {
            get { return _cargos; }
        }
    }

    /// <summary>
    /// A resource; its contents are XML elements.
    /// </summary>
    public sealed class Resource
    {
        private readonly ArrayList _contents = new ArrayList();

        public IList Contents
        {
            get { return _contents; }
        }
    }
}

namespace System.Windows.Annotations.Storage
{
    public abstract class AnnotationStore
    {
        public Resource CreateResource()
        {
            return new Resource();
        }
    }

    /// <summary>
    /// Keeps annotations as XML in a stream: an Annotations root holding Annotation elements, each
    /// holding Resource elements, each holding its contents. Names use the prefix anc.
    /// </summary>
    public sealed class XmlStreamStore : AnnotationStore
    {
        private const string c_prefix = "anc";
        private const string c_namespaceUri = "urn:stand-in:annotations:core";

        private readonly Stream _stream;
        private readonly List<Annotation> _annotations = new List<Annotation>();

        public XmlStreamStore(Stream stream)
        {
            _stream = stream;
        }

        public void AddAnnotation(Annotation annotation)
        {
            _annotations.Add(annotation);
        }

        /// <summary>
        /// Writes the added annotations over the stream's content.
        /// </summary>
        public void Flush()
        {
            XmlDocument document = new XmlDocument();
            document.PreserveWhitespace = true;
            XmlNode root = document.AppendChild(document.CreateElement(c_prefix, "Annotations", c_namespaceUri));
            foreach (Annotation annotation in _annotations)
            {
                XmlNode annotationNode = root.AppendChild(document.CreateElement(c_prefix, "Annotation", c_namespaceUri));
                foreach (Resource resource in annotation.Cargos)
                {
                    XmlNode resourceNode = annotationNode.AppendChild(document.CreateElement(c_prefix, "Resource", c_namespaceUri));
                    foreach (XmlNode content in resource.Contents)
                    {
                        resourceNode.AppendChild(document.ImportNode(content, true));
                    }
                }
            }
            _stream.SetLength(0);
            document.Save(_stream);
        }

        /// <summary>
        /// Reads the stream and returns the first annotation that the XPath, with the prefix anc,
        /// selects; null when it selects none.
        /// </summary>
        public Annotation FindSingleAnnotation(string xpath)
        {
            XmlDocument document = new XmlDocument();
            document.PreserveWhitespace = true;
            _stream.Position = 0;
            document.Load(_stream);
            XmlNamespaceManager namespaces = new XmlNamespaceManager(document.NameTable);
            namespaces.AddNamespace(c_prefix, c_namespaceUri);
            XmlNode node = document.SelectSingleNode(xpath, namespaces);
            if (node == null)
            {
                return null;
            }
            Annotation annotation = new Annotation();
            foreach (XmlNode resourceNode in node.ChildNodes)
            {
                Resource resource = new Resource();
                foreach (XmlNode content in resourceNode.ChildNodes)
                {
                    resource.Contents.Add(content);
                }
                annotation.Cargos.Add(resource);
            }
            return annotation;
        }
    }
}
