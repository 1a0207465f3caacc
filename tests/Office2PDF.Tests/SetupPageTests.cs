using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using EPDM.Interop.epdm;
using SWPDFTaskAddIn.Task.Office2PDF;
using SWPDFTaskAddIn.Task.Office2PDF.Model;
using SWPDFTaskAddIn.Task.Office2PDF.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Office2PDF.Tests
{
    /// <summary>
    /// The setup pages as the vault's setup dialog uses them: LoadData from the task's properties,
    /// the user's choices, StoreData into them; then a new dialog loads them again. The launch pages
    /// write into the task instance what the run then reads.
    /// </summary>
    public sealed class SetupPageTests : IDisposable
    {
        /// <summary>
        /// A GUID makes the folder unique; xUnit builds a new instance for each test, so no test
        /// sees another's files.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "o2p-" + Guid.NewGuid().ToString("N"));
        private readonly EdmVault5 vault = new EdmVault5();
        /// <summary>
        /// The command is a mutable field because LoadData and StoreData take it by ref.
        /// </summary>
        private EdmCmd cmd;

        public SetupPageTests()
        {
            Directory.CreateDirectory(root);
            // The root variable must be set before LoginAuto, which gets the vault's name from the
            // folder's name.
            Environment.SetEnvironmentVariable(EdmVault5.RootVariable, root);
            vault.LoginAuto(Path.GetFileName(root), 0);
            // This one properties object is shared by both page instances of a round trip:
            // StoreData writes into it and the second page's LoadData reads from it.
            cmd = new EdmCmd { meCmdType = EdmCmdType.EdmCmd_TaskSetup, mpoVault = vault, mpoExtra = new EdmTaskProperties(vault, "Convert to PDF") };
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        private static T F<T>(object owner, string field)
        {
            // GetField with Instance and NonPublic finds only fields declared on the page's own
            // type. If the name is wrong, it returns null, and GetValue then throws
            // NullReferenceException.
            return (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        [Fact]
        public void MenuCommandPageKeepsTheMenuCommand()
        {
            var page = new MenuCommandPage();
            page.LoadData(ref cmd);
            // With nothing stored yet, the page shows this default menu text.
            Assert.Equal("Tasks\\Convert to PDF", F<TextBox>(page, "txt_MenuCmd").Text);
            F<CheckBox>(page, "chBox_displayMenuCmd").Checked = true;
            F<TextBox>(page, "txt_MenuCmd").Text = "Tasks\\Make PDF";
            F<TextBox>(page, "txt_MenuCmdHelp").Text = "Makes a PDF of each file";
            page.StoreData(ref cmd);
            // A mbCancel of 0 means the page accepted its values.
            Assert.Equal(0, cmd.mbCancel);

            var again = new MenuCommandPage();
            again.LoadData(ref cmd);
            Assert.True(F<CheckBox>(again, "chBox_displayMenuCmd").Checked);
            Assert.Equal("Tasks\\Make PDF", F<TextBox>(again, "txt_MenuCmd").Text);
            Assert.Equal("Makes a PDF of each file", F<TextBox>(again, "txt_MenuCmdHelp").Text);
        }

        [Fact]
        public void MenuCommandPageRefusesAnEmptyMenuText()
        {
            var page = new MenuCommandPage();
            page.LoadData(ref cmd);
            F<CheckBox>(page, "chBox_displayMenuCmd").Checked = true;
            F<TextBox>(page, "txt_MenuCmd").Text = "";
            // StoreData with an empty menu text opens a modal message box that would block the
            // test. This WinForms timer ticks on the modal loop after 200 ms and closes every open
            // form; ToArray copies the list because closing forms changes OpenForms while it is
            // being enumerated.
            using (var closer = new Timer { Interval = 200 })
            {
                closer.Tick += (s, e) => { foreach (Form form in Application.OpenForms.Cast<Form>().ToArray()) form.Close(); };
                closer.Start();
                page.StoreData(ref cmd);
            }
            // A refusal sets mbCancel to 1 and leaves nothing stored under Office2PDF_MenuCommand.
            Assert.Equal(1, cmd.mbCancel);
            Assert.Null(((IEdmTaskProperties)cmd.mpoExtra).GetValEx("Office2PDF_MenuCommand"));
        }

        [Fact]
        public void OfficeOptionsKeepWordExcelAndPowerPointChoices()
        {
            var page = new MSOfficeOptions();
            page.LoadData(ref cmd);
            // The Word, Excel and PowerPoint panels are private fields of MSOfficeOptions, so they
            // are reached through F before their own controls are.
            var word = F<WordOptions>(page, "wordOptionPage");
            F<RadioButton>(word, "WordPageRangeradioButton").Checked = true;
            F<NumericUpDown>(word, "WordSpecPageStartUPDown").Value = 2;
            F<NumericUpDown>(word, "WordSpecPageEndUPDown").Value = 5;
            F<CheckBox>(word, "WordDocPropCheckBox").Checked = true;
            var excel = F<ExcelOptions>(page, "excelOptionPage");
            F<RadioButton>(excel, "ExcelSheetRangeradioButton").Checked = true;
            F<NumericUpDown>(excel, "ExcelSpecPageStartUPDown").Value = 3;
            F<NumericUpDown>(excel, "ExcelSpecPageEndUPDown").Value = 4;
            F<CheckBox>(excel, "ExcelIgnorePrintAreacheckBox").Checked = true;
            F<CheckBox>(excel, "ExcelAllowUserChangeRadioButton").Checked = true;
            var ppt = F<PPTOptions>(page, "PPTOptionPage");
            F<RadioButton>(ppt, "PPTSlideRangeRadioButton").Checked = true;
            F<NumericUpDown>(ppt, "PPTSpecPageStartUPDown").Value = 6;
            F<NumericUpDown>(ppt, "PPTSpecPageEndUPDown").Value = 9;
            F<CheckBox>(ppt, "FrameSlides_checkBox").Checked = true;
            F<CheckBox>(ppt, "IncludeHiddenSlidecheckBox").Checked = true;
            page.StoreData(ref cmd);

            var again = new MSOfficeOptions();
            again.LoadData(ref cmd);
            word = F<WordOptions>(again, "wordOptionPage");
            // Checking the range button earlier has to come back as the all-pages button being
            // cleared.
            Assert.False(F<RadioButton>(word, "WordAllPagesradioButton").Checked);
            Assert.True(F<RadioButton>(word, "WordPageRangeradioButton").Checked);
            Assert.Equal(2, F<NumericUpDown>(word, "WordSpecPageStartUPDown").Value);
            Assert.Equal(5, F<NumericUpDown>(word, "WordSpecPageEndUPDown").Value);
            Assert.True(F<CheckBox>(word, "WordDocPropCheckBox").Checked);
            excel = F<ExcelOptions>(again, "excelOptionPage");
            Assert.False(F<RadioButton>(excel, "ExcelAllSheetsradioButton").Checked);
            Assert.True(F<RadioButton>(excel, "ExcelSheetRangeradioButton").Checked);
            Assert.Equal(3, F<NumericUpDown>(excel, "ExcelSpecPageStartUPDown").Value);
            Assert.Equal(4, F<NumericUpDown>(excel, "ExcelSpecPageEndUPDown").Value);
            Assert.True(F<CheckBox>(excel, "ExcelIgnorePrintAreacheckBox").Checked);
            Assert.True(F<CheckBox>(excel, "ExcelAllowUserChangeRadioButton").Checked);
            // The unset document-property boxes must stay clear, so storing Word's checked box
            // does not leak into Excel or PowerPoint.
            Assert.False(F<CheckBox>(excel, "ExcelDocProp_checkBox").Checked);
            ppt = F<PPTOptions>(again, "PPTOptionPage");
            Assert.True(F<RadioButton>(ppt, "PPTSlideRangeRadioButton").Checked);
            Assert.Equal(6, F<NumericUpDown>(ppt, "PPTSpecPageStartUPDown").Value);
            Assert.Equal(9, F<NumericUpDown>(ppt, "PPTSpecPageEndUPDown").Value);
            Assert.True(F<CheckBox>(ppt, "FrameSlides_checkBox").Checked);
            Assert.True(F<CheckBox>(ppt, "IncludeHiddenSlidecheckBox").Checked);
            Assert.False(F<CheckBox>(ppt, "PPTDocPropCheckBox").Checked);
        }

        /// <summary>
        /// The theory runs twice: once with a standard paper size picked from the list, and once
        /// with a custom width and height.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DwgDxfOptionsKeepSheetsPaperAndReferences(bool standardSize)
        {
            // The height is passed by ref only because LoadData asks for it; its value is not
            // checked.
            int height = 0;
            var page = new DWGDXFOptions();
            page.LoadData(ref cmd, ref height);
            F<CheckBox>(page, "override_checkBox").Checked = true;
            F<RadioButton>(page, "SpecificRadioButton").Checked = true;
            F<TextBox>(page, "Named_Sheet_text").Text = "Layout1,Layout2";
            F<CheckBox>(page, "AllowUserPaperRadioButton").Checked = true;
            F<RadioButton>(page, "radioButton_Lat_Ver").Checked = true;
            var sizes = F<ComboBox>(page, "standart_size_comboBox");
            if (standardSize)
            {
                F<RadioButton>(page, "StandartButton").Checked = true;
                // If the text were not in the list, FindStringExact would give -1, which clears
                // the selection, and the SelectedItem check below would then throw.
                sizes.SelectedIndex = sizes.FindStringExact("ISO full bleed B4 (353.00 x 250.00 MM)");
            }
            else
            {
                F<RadioButton>(page, "CustomButton").Checked = true;
                F<TextBox>(page, "width_text").Text = "500";
                F<TextBox>(page, "Height_text").Text = "250";
                // Index 0 of the unit list is Millimeters, as the check after loading expects.
                F<ComboBox>(page, "Unit_comboBox").SelectedIndex = 0;
            }
            page.StoreData(ref cmd);

            var again = new DWGDXFOptions();
            again.LoadData(ref cmd, ref height);
            Assert.True(F<CheckBox>(again, "override_checkBox").Checked);
            Assert.True(F<RadioButton>(again, "SpecificRadioButton").Checked);
            Assert.False(F<RadioButton>(again, "radioAllPages").Checked);
            Assert.Equal("Layout1,Layout2", F<TextBox>(again, "Named_Sheet_text").Text);
            Assert.True(F<CheckBox>(again, "AllowUserPaperRadioButton").Checked);
            Assert.False(F<CheckBox>(again, "AllowUserSheetRadioButton").Checked);
            Assert.True(F<RadioButton>(again, "radioButton_Lat_Ver").Checked);
            Assert.False(F<RadioButton>(again, "radioButton_Ref_Version").Checked);
            // Exactly one of the standard and custom buttons must come back checked, matching the
            // case this run stored.
            Assert.Equal(standardSize, F<RadioButton>(again, "StandartButton").Checked);
            Assert.Equal(!standardSize, F<RadioButton>(again, "CustomButton").Checked);
            if (standardSize)
            {
                Assert.Equal("ISO full bleed B4 (353.00 x 250.00 MM)", F<ComboBox>(again, "standart_size_comboBox").SelectedItem.ToString());
            }
            else
            {
                Assert.Equal("500", F<TextBox>(again, "width_text").Text);
                Assert.Equal("250", F<TextBox>(again, "Height_text").Text);
                Assert.Equal("Millimeters", F<ComboBox>(again, "Unit_comboBox").SelectedItem.ToString());
            }
        }

        [Fact]
        public void OutputFilesPageKeepsPathsAndReplacing()
        {
            var page = new OutputFileDetailsPage();
            page.LoadData(ref cmd);
            // Replacing duplicates is on by default, so clearing it is what the round trip checks.
            Assert.True(F<CheckBox>(page, "chBox_ReplaceDupe").Checked);
            // The tokens are stored as typed; only the run expands them.
            F<TextBox>(page, "txt_OutputPath").Text = "<RootFolder>\\PDF\\<FileName>_<FileRev>_<#yyyyMMdd#>";
            F<TextBox>(page, "txt_SecOutputPath").Text = "\\\\server\\share\\<FileName>";
            F<TextBox>(page, "txt_ErrorLogPath").Text = "<RootFolder>\\Logs";
            F<CheckBox>(page, "chBox_ReplaceDupe").Checked = false;
            page.StoreData(ref cmd);

            var again = new OutputFileDetailsPage();
            again.LoadData(ref cmd);
            Assert.Equal("<RootFolder>\\PDF\\<FileName>_<FileRev>_<#yyyyMMdd#>", F<TextBox>(again, "txt_OutputPath").Text);
            Assert.Equal("\\\\server\\share\\<FileName>", F<TextBox>(again, "txt_SecOutputPath").Text);
            Assert.Equal("<RootFolder>\\Logs", F<TextBox>(again, "txt_ErrorLogPath").Text);
            Assert.False(F<CheckBox>(again, "chBox_ReplaceDupe").Checked);
        }

        [Fact]
        public void OutputPathTokensExpandDatesByTheirFormatAndMissingCardValuesToNothing()
        {
            // The file is written to disk first, since GetFileFromPath has to find it under the
            // vault root.
            string docs = Directory.CreateDirectory(Path.Combine(root, "Docs")).FullName;
            File.WriteAllText(Path.Combine(docs, "report.docx"), "text");
            IEdmFolder5 folder;
            IEdmFile5 file = vault.GetFileFromPath(Path.Combine(docs, "report.docx"), out folder);
            var page = new OutputFileDetailsPage();
            page.LoadData(ref cmd);
            // The path mixes a root token, the file name, two date tokens and the card variable
            // Project, which this file does not have.
            F<TextBox>(page, "txt_OutputPath").Text = "<RootFolder>/PDF/<FileName>_<#yyyyMMdd#>_<#dd.MM#>_<%Project%>";
            page.StoreData(ref cmd);
            // The instance is made after StoreData and returns the stored output path under
            // Office2PDF_OutputPath.
            var instance = new EdmTaskInstance(vault, "Convert to PDF");

            var run = new PdfTaskExecutor(vault, instance);
            // ParseOutputPath is private, so reflection calls it with the file and folder IDs, the
            // script type and the stored path.
            string path = (string)typeof(PdfTaskExecutor).GetMethod("ParseOutputPath", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(run, new object[] { file.ID, folder.ID, SWPDFTaskAddIn.Task.Office2PDF.Util.Constants.ScriptType.Office2PDF, (string)instance.GetValEx("Office2PDF_OutputPath") });
            // The root token becomes root, FileName becomes report, and the yyyyMMdd token becomes
            // today in that pattern. The missing Project value becomes nothing, which leaves a
            // trailing underscore before the .pdf that is appended.
            Assert.Equal(root + "/PDF/report_" + DateTime.Now.ToString("yyyyMMdd") + "_" + DateTime.Now.ToString("yyyy-MM-dd") + "_.pdf", path);
        }

        [Fact]
        public void LaunchPagesWriteTheOptionsTheRunReads()
        {
            var instance = new EdmTaskInstance(vault, "Convert to PDF");
            var launch = new EdmCmd { meCmdType = EdmCmdType.EdmCmd_TaskLaunch, mpoVault = vault, mpoExtra = instance };
            int height = 0;
            // These Allow_ flags are set in the initializer, so they are already true when
            // LoadData runs for a launch.
            var dwg = new DWGDXFOptions { Allow_UserSheet = true, Allow_UserPaper = true, Allow_UserRef = true };
            dwg.LoadData(ref launch, ref height);
            F<RadioButton>(dwg, "SpecificRadioButton").Checked = true;
            F<TextBox>(dwg, "Named_Sheet_text").Text = "A,B";
            F<RadioButton>(dwg, "CustomButton").Checked = true;
            F<TextBox>(dwg, "width_text").Text = "100";
            F<TextBox>(dwg, "Height_text").Text = "50";
            F<ComboBox>(dwg, "Unit_comboBox").SelectedIndex = 0;
            // This overload writes the page's choices straight into the task instance, which the
            // parse methods below read.
            dwg.StoreData(instance);
            IEdmTaskProperties none = null;
            var ppt = new PPTOptions();
            // The page gets null properties, so it loads nothing from a setup before the test sets
            // its controls.
            ppt.LoadData(ref none);
            F<RadioButton>(ppt, "PPTSlideRangeRadioButton").Checked = true;
            F<NumericUpDown>(ppt, "PPTSpecPageEndUPDown").Value = 3;
            F<NumericUpDown>(ppt, "PPTSpecPageStartUPDown").Value = 2;
            F<CheckBox>(ppt, "FrameSlides_checkBox").Checked = true;
            ppt.StoreData(instance);

            // GetUninitializedObject makes an executor without running its constructor or field
            // initializers, so ParseDWGScript sees the instance only through its argument.
            var run = FormatterServices.GetUninitializedObject(typeof(PdfTaskExecutor));
            MethodInfo parseDwg = typeof(PdfTaskExecutor).GetMethod("ParseDWGScript", BindingFlags.NonPublic | BindingFlags.Instance);
            MethodInfo parsePpt = typeof(PdfTaskExecutor).GetMethod("ParsePPT", BindingFlags.NonPublic | BindingFlags.Static);
            // Each bracketed placeholder in the template is replaced, and the bars keep the
            // results apart for one comparison.
            string dwgScript = (string)parseDwg.Invoke(run, new object[] { instance,
                "[__DWG_EXPORTALL_SHEET]|[__DWG_EXPORTSPEC_SHEET]|[__DWG_EXPORTSPEC_NAMEDSHEET]|[__DWG_EXPORT_STANDPAPERSIZE]|[__DWG_EXPORT_WIDTH]|[__DWG_EXPORT_HEIGHT]|[__DWG_EXPORT_UNIT]",
                new EdmTaskFileInfo { SourceFilePath = Path.Combine(root, "plan.dwg") } });
            // Specific sheets were chosen, so all-sheets is False and specific is True. The names
            // A,B become a From list, and the custom size gives False for standard paper, then
            // 100, 50 and the unit as 8.
            Assert.Equal("False|True| From { \"A\", \"B\"}|False|100|50|8", dwgScript);
            // ParsePPT is static, so it is invoked with a null target.
            string pptScript = (string)parsePpt.Invoke(null, new object[] { EdmTaskFileInfo.FileType.PowerPoint, instance,
                "[__MS_PPT_EXPORTALL_PAGE]|[__MS_PPT_START_RANGE]|[__MS_PPT_END_RANGE]|[__MS_PPT_FRAMESLIDES]" });
            // The slide range gives all-pages False, start 2 and end 3, and the framed-slides box
            // comes out as 1 rather than True.
            Assert.Equal("False|2|3|1", pptScript);
        }
    }
}
