/*
 * Wraps unit codes and named sheet sizes so each shows as readable text through ToString; the
 * partial options page class adds no members here.
 */
using System.Windows.Forms;

namespace SWPDFTaskAddIn.Task.Office2PDF.UI;

public partial class DWGDXFOptions : TaskSetupPage
{
}

public class UnitItem
{
	private const int UnitMillimeters = 8;
	private const int UnitInches = 11;

	public int unit_index;

	public UnitItem(int unit_index)
	{
		this.unit_index = unit_index;
	}

	public override string ToString()
	{
		string result = "";
		// Only codes 8 and 11 get a label; any other unit_index yields an empty string.
		switch (unit_index)
		{
			case UnitMillimeters:
				result = "Millimeters";
				break;
			case UnitInches:
				result = "Inches";
				break;
		}
		return result;
	}
}

public class StandartItem
{
	private const int UnitMillimeters = 8;
	private const int UnitInches = 11;

	public int unit_index;
	public double width;
	public double height;
	public string name;

	public StandartItem(string name, int unit_index, double width, double height)
	{
		this.unit_index = unit_index;
		this.width = width;
		this.height = height;
		this.name = name;
	}

	public override string ToString()
	{
		// For example, name "A4" with 210, 297 and unit 8 gives "A4 (210.00 x 297.00 MM)"; an
		// unknown unit adds no suffix before the closing parenthesis.
		string result = name + " (" + width.ToString("0.00") + " x " + height.ToString("0.00");
		switch (unit_index)
		{
			case UnitMillimeters:
				result += " MM";
				break;
			case UnitInches:
				result += " Inches";
				break;
		}

		result += ")";

		return result;
	}
}
