// Stand-in for AvalonEdit: TextEditor is a multi-line TextBox in a fixed-width font. It keeps the syntax
// highlighting definition it is given but colours nothing (a plain TextBox draws one colour).
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

namespace ICSharpCode.AvalonEdit
{
    public class TextEditor : TextBox
    {
        public TextEditor()
        {
            AcceptsReturn = true;
            AcceptsTab = true;
            FontFamily = new FontFamily("Consolas, Courier New");
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        public IHighlightingDefinition SyntaxHighlighting { get; set; }
    }
}

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public interface IHighlightingDefinition
    {
        string Name { get; }
    }

    /// <summary>Resolves the definitions an xshd file refers to by name.</summary>
    public interface IHighlightingDefinitionReferenceResolver { }

    public class HighlightingManager : IHighlightingDefinitionReferenceResolver
    {
        public static HighlightingManager Instance { get; } = new HighlightingManager();
    }
}

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
    /// <summary>The root of an .xshd file: the language's name and file extensions.</summary>
    public class XshdSyntaxDefinition
    {
        public string Name { get; set; }
        public IList<string> Extensions { get; } = new List<string>();
    }

    public static class HighlightingLoader
    {
        private class Definition : IHighlightingDefinition
        {
            public string Name { get; set; }
        }

        /// <summary>Reads an .xshd document; its root must be a SyntaxDefinition element.</summary>
        public static XshdSyntaxDefinition LoadXshd(XmlReader reader)
        {
            reader.MoveToContent();
            if (reader.LocalName != "SyntaxDefinition") throw new XmlException("Not a syntax definition: <" + reader.LocalName + ">");
            var definition = new XshdSyntaxDefinition { Name = reader.GetAttribute("name") };
            foreach (var extension in (reader.GetAttribute("extensions") ?? string.Empty).Split(';').Where(e => e.Length > 0))
            {
                definition.Extensions.Add(extension);
            }
            return definition;
        }

        public static IHighlightingDefinition Load(XshdSyntaxDefinition syntaxDefinition, IHighlightingDefinitionReferenceResolver resolver)
        {
            return new Definition { Name = syntaxDefinition.Name };
        }
    }
}
