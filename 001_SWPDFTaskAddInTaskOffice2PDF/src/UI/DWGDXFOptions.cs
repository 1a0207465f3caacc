/*
 * A settings page built on TaskSetupPage that holds controls for choosing sheets, paper size and
 * the source file reference, along with the custom paper dimensions and the standard-or-custom
 * size choice. The constructor creates the controls with InitializeComponent and then sets the
 * page name from TranslationForm.GetString.
 */
using System.Windows.Forms;
namespace SWPDFTaskAddIn.Task.Office2PDF.UI
{
	/// <summary>
	/// Conversion settings page for DWG/DXF output.
	/// </summary>
	public partial class DWGDXFOptions : TaskSetupPage
	{
		#region Constants

		#endregion

		#region Private Variables

		private const int OFFSET_BETWEEN_GROUP = 5;
		/// <summary>
		/// The custom width, height and unit are kept apart from the text boxes and the unit combo
		/// box.
		/// </summary>
		double custom_size_width;
		double custom_size_height;
		int custom_size_unit;
		/// <summary>
		/// Starts as true, so a new page begins with the standard-size choice rather than custom
		/// dimensions.
		/// </summary>
		bool standart_size = true;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.RadioButton radioAllPages;
		private System.Windows.Forms.CheckBox override_checkBox;
		private System.Windows.Forms.CheckBox Doc_checkBox;
		private System.Windows.Forms.RadioButton SpecificRadioButton;
		private System.Windows.Forms.CheckBox AllowUserSheetRadioButton;
		private System.Windows.Forms.TextBox Named_Sheet_text;
		private System.Windows.Forms.GroupBox Sheet_groupBox;
		private System.Windows.Forms.GroupBox PaperSize_groupBox;
		private System.Windows.Forms.TextBox width_text;
		private System.Windows.Forms.Label width_label;
		private System.Windows.Forms.ComboBox standart_size_comboBox;
		private System.Windows.Forms.RadioButton CustomButton;
		private System.Windows.Forms.RadioButton StandartButton;
		private System.Windows.Forms.ComboBox Unit_comboBox;
		private System.Windows.Forms.Label unit_label;
		private System.Windows.Forms.TextBox Height_text;
		private System.Windows.Forms.Label height_label;
		private System.Windows.Forms.GroupBox SrcFileRef_groupBox;
		private System.Windows.Forms.RadioButton radioButton_Lat_Ver;
		private System.Windows.Forms.RadioButton radioButton_Ref_Version;
		private System.Windows.Forms.CheckBox AllowUserPaperRadioButton;
		private System.Windows.Forms.CheckBox AllowUserRefRadioButton;

		#endregion

		#region Public Functions

		public DWGDXFOptions()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Name is set after InitializeComponent, so this value overrides any name the designer
			// code assigns.
			this.Name = TranslationForm.GetString(305, "Conversion Settings");
		}

		#endregion
	}
}
