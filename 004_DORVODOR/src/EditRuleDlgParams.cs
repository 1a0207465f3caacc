/*
 * Carries the rule editor's inputs: selectable contexts, the text to edit, a caret position for
 * inserting or locating a token, suggestion lists, and whether to move the caret after the first
 * brace.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SW.Common.Configs.Sections;
using SW.Common.Helpers;
using SW.Common.Logger;

namespace DORVODOR
{
    public class EditRuleDlgParams
    {
        public IList<DorvodorContextConfiguration> Contexts { get; set; }
        public string SourceText { get; set; }
        public int SourcePosition { get; set; }
        public List<string> VaultVarsList { get; set; }
        public List<string> VaultSerGensList { get; set; }
        public bool ModifyCursorPosition { get; set; }
    }
}
