/*
 * Hosts a code editor that uses a syntax-highlighting definition embedded in the assembly. The
 * constructor binds the view model first, keeps a reference to it, then finds the first manifest
 * resource whose name contains "Lua.xshd", parses it and assigns it to the editor. If no resource
 * matches or parsing fails, the constructor throws an Exception that carries only the original
 * message.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Telvevan.Core.Presentation;
using Telvevan.FibroViewLite.Desktop.ViewModel;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;

namespace Telvevan.FibroViewLite.Desktop.View
{
    /// <summary>
    /// CommentsPickerView.xaml 的交互逻辑
    /// </summary>
    public partial class CommentsPickerView : UserControl, IView
    {
        private readonly CommentsPickerViewModel vm;

        public CommentsPickerView(CommentsPickerViewModel vm)
        {
            InitializeComponent();

            // The view model is bound before the highlighting is loaded, so it is already
            // initialized if loading then throws.
            vm.Init(this);

            this.vm = vm;

            try
            {
                string s = GetType().Assembly.GetManifestResourceNames().First(v => v.Contains("Lua.xshd"));
                using (Stream stream = GetType().Assembly.GetManifestResourceStream(s))
                using (XmlReader reader = XmlReader.Create(stream))
                {
                    // 加载高亮方案
                    XshdSyntaxDefinition xshd = HighlightingLoader.LoadXshd(reader);
                    TextEditor.SyntaxHighlighting = HighlightingLoader.Load(xshd, HighlightingManager.Instance);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        private void RunButton_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
