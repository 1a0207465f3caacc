/*
 * Provides the binding objects behind a properties dialog, plus a text-box helper, and reads the
 * selected document from PropertiesDialog.SelectedNode. UICustomProperty wraps one custom
 * property, maps its type to and from localized resource text and, when its value is link notation
 * for the selected document, finds its displayed value by looking up the stripped expression in
 * that document's defined expression values. CustomPropertyGroup wraps a grid row around an
 * exemplar UICustomProperty, with display flags and equality by name and type.
 * MergedDefaultProperties folds the default properties of several document nodes into one set and
 * marks each field that differs. MaintainSelectAllTextBox is an attached property that keeps a
 * TextBox's whole text selected.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml.Serialization;

using TreehouseModel;

namespace TreehouseLibrary
{
	/// <summary>
	/// Each setter stores its field and then raises PropertyChanged; a type change is announced
	/// under the name PropertyTypeStr.
	/// </summary>
	public class UICustomProperty : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		void Notify(string propName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propName));
			}
		}

		/// <summary>
		/// Builds the property for the placeholder row: type Unknown, with empty value and
		/// evaluated value.
		/// </summary>
		public UICustomProperty(string propName)
		{
			propertyName = propName;
			propertyType = CustomProperty.PropertyTypes.Unknown;
			valueTextExp = "";
			evaluatedValue = "";
		}

		/// <summary>
		/// valueTextExp takes the link when one is given and the value otherwise, and it must be
		/// set first because IsValueTextExp reads it. A linked property whose value equals the link
		/// text gets N/A.
		/// </summary>
		public UICustomProperty(string name, CustomProperty.PropertyTypes type, string value, string link = "")
		{
			propertyName = name;
			propertyType = type;
			valueTextExp = string.IsNullOrEmpty(link) ? value : link;
			evaluatedValue = IsValueTextExp && value.Equals(link) ? "N/A" : value; // if linked and same value is evaluated value, could not find linked doc
		}

		private string propertyName;
		public string PropertyName
		{
			get { return propertyName; }
			set { propertyName = value; Notify("PropertyName"); } // doesn't change to TreehouseModel
		}

		private CustomProperty.PropertyTypes propertyType;
		public CustomProperty.PropertyTypes PropertyType
		{
			get { return propertyType; }
			set { propertyType = value; Notify("PropertyTypeStr"); }
		}
		// string representation for serializing 
		public string PropertyTypeStr
		{
			// Text, Date, Number and Yes/No return localized resource text, the text that the
			// setter reads back, and unknown returns an empty string.
			get
			{
				if (propertyType == CustomProperty.PropertyTypes.String)
					return Application.Current.FindResource("Text").ToString();
				else if (propertyType == CustomProperty.PropertyTypes.Date)
					return Application.Current.FindResource("Date").ToString();
				else if (propertyType == CustomProperty.PropertyTypes.Number)
					return Application.Current.FindResource("Number").ToString();
				else if (propertyType == CustomProperty.PropertyTypes.YesNo)
					return Application.Current.FindResource("Yes or No").ToString();
				else if (propertyType == CustomProperty.PropertyTypes.Unknown)
					return "";
				// Reached only for an enum value not tested above, and returns that value's name.
				return propertyType.ToString();
			}
			set
			{
				// Parsing matches the localized resource text exactly. Any other string, including
				// an empty one, becomes Unknown.
				if (value == Application.Current.FindResource("Text").ToString()) // default
					propertyType = CustomProperty.PropertyTypes.String;
				else if (value == Application.Current.FindResource("Date").ToString())
					propertyType = CustomProperty.PropertyTypes.Date;
				else if (value == Application.Current.FindResource("Number").ToString()) // Text containing numbers...
					propertyType = CustomProperty.PropertyTypes.Number;
				else if (value == Application.Current.FindResource("Yes or No").ToString())
					propertyType = CustomProperty.PropertyTypes.YesNo;
				else
					propertyType = CustomProperty.PropertyTypes.Unknown;
			}
		}

		private string valueTextExp;
		public string ValueTextExp
		{
			get { return valueTextExp; }
			set { valueTextExp = value; EvaluatedValue = value; Notify("ValueTextExp"); } // SelectedItem binds to ItemsSource but ItemsSource must be raw string
		}
		private string evaluatedValue;
		public string EvaluatedValue
		{
			get { return evaluatedValue; }
			// The incoming value is used only when valueTextExp is not link notation; for a link
			// it is ignored and the result comes from the selected node's
			// AlreadyDefinedExpressionValues, or is N/A when the key is absent.
			set
			{
				if (IsValueTextExp)
				{
					DocumentNode selectedNode = PropertiesDialog.SelectedNode;

					// remove link notation prefix and postfix to Evaluated Value
					string linkedValue = valueTextExp;
					string func = "\"SW-";
					string thisDocLoc = selectedNode.IsVirtual && selectedNode.ImportedFileName.Length > 0 ?
											selectedNode.ImportedFileName : selectedNode.Filename;
					string at = "@" + thisDocLoc + "\"";
					int funcIndex = linkedValue.IndexOf(func);
					linkedValue = funcIndex < 0 ? linkedValue : linkedValue.Remove(funcIndex, func.Length); // remove "SW-
					int atIndex = linkedValue.IndexOf(at);
					linkedValue = atIndex < 0 ? linkedValue : linkedValue.Remove(atIndex, at.Length); // remove @ExcelFile.xlsx"
					int atIndex2 = linkedValue.IndexOf("@@");
					linkedValue = atIndex2 < 0 ? linkedValue : linkedValue.Remove(atIndex2); // remove @@ExcelFile

					if (selectedNode.AlreadyDefinedExpressionValues.ContainsKey(linkedValue)) // already defined formula
						evaluatedValue = selectedNode.AlreadyDefinedExpressionValues[linkedValue];
					else
						evaluatedValue = "N/A";
				}
				else
				{
					evaluatedValue = value; // should never be linked
				}
				Notify("EvaluatedValue");
			}
		}
		/// <summary>
		/// True only when a node is selected and the text contains both the quoted SW- prefix and
		/// an @ followed by that node's file name and a closing quote.
		/// </summary>
		public bool IsValueTextExp // check whether value is link notation
		{
			get
			{
				bool linkStatus = false;
				if (PropertiesDialog.SelectedNode != null)
				{
					DocumentNode selectedNode = PropertiesDialog.SelectedNode;
					string thisDocLoc = selectedNode.IsVirtual && selectedNode.ImportedFileName.Length > 0 ? selectedNode.ImportedFileName : selectedNode.Filename;
					string at = "@" + thisDocLoc + "\"";
					if (valueTextExp.Contains("\"SW-") &&
											valueTextExp.Contains(at))
					{
						linkStatus = true;
					}
				}
				return linkStatus;
			}
		}
		/// <summary>
		/// Compares name and type with another UICustomProperty or with an object whose direct base
		/// type is CustomProperty; anything else gives false, and a null argument throws at
		/// GetType.
		/// </summary>
		public bool PropertiesEqual(object obj)
		{
			if (obj.GetType() == typeof(UICustomProperty))
			{
				UICustomProperty ucp = obj as UICustomProperty;
				return ucp.PropertyName == this.PropertyName &&
						ucp.propertyType == this.propertyType;
			}
			else if (obj.GetType().BaseType == typeof(CustomProperty))
			{
				CustomProperty cp = obj as CustomProperty;
				return cp.PropertyName == this.PropertyName &&
						cp.PropertyType == this.propertyType;
			}
			return false;
		}
	}

	/// <summary>
	/// Each setter notifies under its own name, and the exemplar supplies the name, type and value
	/// that the row shows.
	/// </summary>
	public class CustomPropertyGroup : INotifyPropertyChanged
	{
		private ObservableCollection<string> typesList;

		private UICustomProperty exemplar; // one of the custom properties


		/// <summary>
		/// The index of the row in the datagrid
		/// </summary>
		private string rowIndex;
		public string RowIndex
		{
			get { return rowIndex; }
			set { rowIndex = value; Notify("RowIndex"); }
		}


		private bool isBlackBackground;
		public bool IsBlackBackground
		{
			get { return isBlackBackground; }
			set { isBlackBackground = value; Notify("IsBlackBackground"); }
		}

		private bool isLastRow;
		public bool IsLastRow
		{
			get { return isLastRow; }
			set { isLastRow = value; Notify("IsLastRow"); }
		}

		private bool isForegroundRed;
		public bool IsForegroundRed
		{
			get { return isForegroundRed; }
			set { isForegroundRed = value; Notify("IsForegroundRed"); }
		}

		public ObservableCollection<string> TypesList
		{
			get { return typesList; }
			set { typesList = value; Notify("TypesList"); }
		}

		private bool isHomogeneous = true;
		public bool IsHomogeneous
		{
			get { return isHomogeneous; }
			// IsVarying has no setter, so its change is announced here.
			set { isHomogeneous = value; Notify("IsHomogeneous"); Notify("IsVarying"); }
		}

		public bool IsVarying
		{
			get { return !isHomogeneous; } // isHomogeneous is default behaviour
		}

		public UICustomProperty Exemplar
		{
			get { return exemplar; }
		}

		public event PropertyChangedEventHandler PropertyChanged;
		void Notify(string propName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propName));
			}
		}

		/// <summary>
		/// Makes the trailing blank row: IsLastRow is set, and a placeholder name is used that
		/// PrepareCellForEdit clears when editing starts. TypesList is a new collection copied from
		/// the dialog's list, so rows do not share one instance.
		/// </summary>
		public CustomPropertyGroup(int index = 0)
		{
			IsLastRow = true;
			this.TypesList = new ObservableCollection<string>(PropertiesDialog.TypesList);
			rowIndex = index.ToString();
			exemplar = new UICustomProperty("<" + Application.Current.FindResource("Type a new property").ToString() + ">"); // default empty row
		}

		/// <summary>
		/// Only a CustomStringProperty supplies LinkedTo; other types pass an empty link, so their
		/// value is used as is.
		/// </summary>
		public CustomPropertyGroup(CustomProperty customProp, int index)
		{
			this.TypesList = new ObservableCollection<string>(PropertiesDialog.TypesList);
			rowIndex = index.ToString();

			string link = "";
			if (customProp is CustomStringProperty)
			{
				CustomStringProperty csp = customProp as CustomStringProperty;
				link = csp.LinkedTo;
			}
			exemplar = new UICustomProperty(customProp.PropertyName, customProp.PropertyType, customProp.StringValue, link);
		}

		// 2017-08-28 Many sets of custom properties
		public void AddPropertyToGroup(CustomProperty customProp)
		{
			// The group turns non-homogeneous only while still homogeneous and when
			// PropertiesEqual finds the same name and type; a Text exemplar then shows the
			// localized Multiple Values text in red.
			if (isHomogeneous && exemplar.PropertiesEqual(customProp))
			{
				this.IsHomogeneous = false;
				if (exemplar.PropertyType == CustomProperty.PropertyTypes.String) // Text is default if not specified; set default value for now
				{
					exemplar.EvaluatedValue = Application.Current.FindResource("Multiple Values").ToString();
					// Setting ValueTextExp also writes EvaluatedValue again through its setter.
					exemplar.ValueTextExp = Application.Current.FindResource("Multiple Values").ToString();
					this.IsForegroundRed = true;
				}
			}
		}

		/// <summary>
		/// Rows are equal when their exemplars share name and type; value and row index are
		/// ignored.
		/// </summary>
		public override bool Equals(object obj)
		{
			var obj2 = obj as CustomPropertyGroup;
			bool equalStatus = false;
			if (obj2 != null)
				equalStatus = obj2.Exemplar.PropertyName == this.Exemplar.PropertyName &&
								obj2.Exemplar.PropertyType == this.Exemplar.PropertyType;
			return equalStatus;
		}

		public override int GetHashCode()
		{ // implemented because Equals is, from the same name and type
			return (this.Exemplar.PropertyName, this.Exemplar.PropertyType).GetHashCode();
		}
	}

	/// <summary>
	/// Each of the five fields either keeps the value all nodes share or holds the Multiple Values
	/// text, in which case its Homogeneous flag is false and its matching Varies or Vary flag is
	/// true.
	/// </summary>
	public class MergedDefaultProperties : INotifyPropertyChanged
	{
		private string author;
		private string keywords;
		private string comments;
		private string title;
		private string subject;

		public event PropertyChangedEventHandler PropertyChanged;
		void Notify(string propName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propName));
			}
		}

		public string Author
		{
			get { return author; }
			// Assigning through the property marks the field homogeneous again; the text itself
			// raises no notification.
			set { author = value; this.AuthorHomogeneous = true; }
		}
		private bool authorHomogeneous = true;
		public bool AuthorHomogeneous
		{
			get { return authorHomogeneous; }
			set { authorHomogeneous = value; Notify("AuthorHomogeneous"); Notify("AuthorVaries"); }
		}
		public bool AuthorVaries
		{
			get { return !authorHomogeneous; }
		}

		public string Keywords
		{
			get { return keywords; }
			set { keywords = value; this.KeywordsHomogeneous = true; }
		}
		private bool keywordsHomogeneous = true;
		public bool KeywordsHomogeneous
		{
			get { return keywordsHomogeneous; }
			set { keywordsHomogeneous = value; Notify("KeywordsHomogeneous"); Notify("KeywordsVary"); }
		}
		public bool KeywordsVary
		{
			get { return !keywordsHomogeneous; }
		}

		public string Comments
		{
			get { return comments; }
			set { comments = value; this.CommentsHomogeneous = true; }
		}
		private bool commentsHomogeneous = true;
		public bool CommentsHomogeneous
		{
			get { return commentsHomogeneous; }
			set { commentsHomogeneous = value; Notify("CommentsHomogeneous"); Notify("CommentsVary"); }
		}
		public bool CommentsVary
		{
			get { return !commentsHomogeneous; }
		}

		public string Title
		{
			get { return title; }
			set { title = value; this.TitleHomogeneous = true; }
		}
		private bool titleHomogeneous = true;
		public bool TitleHomogeneous
		{
			get { return titleHomogeneous; }
			set { titleHomogeneous = value; Notify("TitleHomogeneous"); Notify("TitleVaries"); }
		}
		public bool TitleVaries
		{
			get { return !titleHomogeneous; }
		}

		public string Subject
		{
			get { return subject; }
			set { subject = value; this.SubjectHomogeneous = true; }
		}
		private bool subjectHomogeneous = true;
		public bool SubjectHomogeneous
		{
			get { return subjectHomogeneous; }
			set
			{
				this.subjectHomogeneous = value;
				Notify("SubjectHomogeneous");
				Notify("SubjectVaries");
			}
		}
		public bool SubjectVaries
		{
			get { return !subjectHomogeneous; }
		}

		/// <summary>
		/// The first node seeds every field, and each later node is compared with the current
		/// field, which after a mismatch holds the Multiple Values text. For example, authors A, A,
		/// B end as Multiple Values with AuthorHomogeneous false, and the flag is never set back
		/// here. Fields are written directly, so the setters' reset to homogeneous does not run. An
		/// empty set leaves every field null and every flag true.
		/// </summary>
		public MergedDefaultProperties(TreehouseModel.HashSet<DocumentNode> nodesToMerge)
		{
			int index = 0;
			foreach (DocumentNode node in nodesToMerge)
			{
				if (index == 0) // default
				{
					author = node.DefaultProperties.author;
					keywords = node.DefaultProperties.keywords;
					comments = node.DefaultProperties.comments;
					title = node.DefaultProperties.title;
					subject = node.DefaultProperties.subject;
				}
				else // check if homogeneous
				{
					if (author != node.DefaultProperties.author)
					{
						AuthorHomogeneous = false;
						author = Application.Current.FindResource("Multiple Values").ToString();
					}

					if (keywords != node.DefaultProperties.keywords)
					{
						KeywordsHomogeneous = false;
						keywords = Application.Current.FindResource("Multiple Values").ToString();
					}

					if (comments != node.DefaultProperties.comments)
					{
						CommentsHomogeneous = false;
						comments = Application.Current.FindResource("Multiple Values").ToString();
					}

					if (title != node.DefaultProperties.title)
					{
						TitleHomogeneous = false;
						title = Application.Current.FindResource("Multiple Values").ToString();
					}

					if (subject != node.DefaultProperties.subject)
					{
						subjectHomogeneous = false;
						subject = Application.Current.FindResource("Multiple Values").ToString();
					}
				}
				index = index + 1;
			}
		}

		// placeholder constructor for deserializing
		public MergedDefaultProperties()
		{
		}
	}

	/// <summary>
	/// When HoldSelectAll is true on a TextBox, its whole text is selected on mouse down, mouse up,
	/// focus, and any selection change that leaves part of it unselected; setting it to false
	/// removes those handlers.
	/// </summary>
	public static class MaintainSelectAllTextBox
	{
		public static DependencyProperty HoldSelectAllProperty =
									DependencyProperty.RegisterAttached("HoldSelectAll", typeof(bool), typeof(MaintainSelectAllTextBox), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnHoldSelectAllChanged)));

		public static bool GetHoldSelectAll(DependencyObject d)
		{
			return (bool)d.GetValue(HoldSelectAllProperty);
		}

		// 2019-06-11 have to move attached property here from xaml or else get weird errors
		public static void SetHoldSelectAll(DependencyObject sender, bool value)
		{
			sender.SetValue(HoldSelectAllProperty, value);
			// The mouse-up handler is registered with handledEventsToo set to true, so it runs
			// even after the TextBox has marked the event handled.
			if (sender is TextBox && value)
			{
				((TextBox)sender).AddHandler(TextBox.MouseUpEvent, new RoutedEventHandler(OnSelectAllText), true);
				((TextBox)sender).AddHandler(TextBox.MouseDownEvent, new RoutedEventHandler(OnSelectAllText));
				((TextBox)sender).AddHandler(TextBox.GotFocusEvent, new RoutedEventHandler(OnSelectAllText));
				((TextBox)sender).AddHandler(TextBoxBase.SelectionChangedEvent, new RoutedEventHandler(SelectionChanged));
			}
			else if (sender is TextBox && !value)
			{
				((TextBox)sender).RemoveHandler(TextBox.MouseUpEvent, new RoutedEventHandler(OnSelectAllText));
				((TextBox)sender).RemoveHandler(TextBox.MouseDownEvent, new RoutedEventHandler(OnSelectAllText));
				((TextBox)sender).RemoveHandler(TextBox.GotFocusEvent, new RoutedEventHandler(OnSelectAllText));
				((TextBox)sender).RemoveHandler(TextBoxBase.SelectionChangedEvent, new RoutedEventHandler(SelectionChanged));
			}
		}

		/// <summary>
		/// Runs on each change of the property value and attaches or removes the same handlers as
		/// SetHoldSelectAll.
		/// </summary>
		private static void OnHoldSelectAllChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			if (sender is TextBox && (bool)e.NewValue)
			{
				((TextBox)sender).AddHandler(TextBox.MouseUpEvent, new RoutedEventHandler(OnSelectAllText), true);
				((TextBox)sender).AddHandler(TextBox.MouseDownEvent, new RoutedEventHandler(OnSelectAllText));
				((TextBox)sender).AddHandler(TextBox.GotFocusEvent, new RoutedEventHandler(OnSelectAllText));
				((TextBox)sender).AddHandler(TextBoxBase.SelectionChangedEvent, new RoutedEventHandler(SelectionChanged));
			}
			else if (sender is TextBox && !(bool)e.NewValue)
			{
				((TextBox)sender).RemoveHandler(TextBox.MouseUpEvent, new RoutedEventHandler(OnSelectAllText));
				((TextBox)sender).RemoveHandler(TextBox.MouseDownEvent, new RoutedEventHandler(OnSelectAllText));
				((TextBox)sender).RemoveHandler(TextBox.GotFocusEvent, new RoutedEventHandler(OnSelectAllText));
				((TextBox)sender).RemoveHandler(TextBoxBase.SelectionChangedEvent, new RoutedEventHandler(SelectionChanged));
			}
		}

		private static void OnSelectAllText(object sender, RoutedEventArgs e)
		{
			if (sender is TextBox)
				((TextBox)sender).SelectAll();
		}

		/// <summary>
		/// Empty text counts as fully selected, because Text and SelectedText are then both empty;
		/// any narrower selection is widened back to the whole text.
		/// </summary>
		private static void SelectionChanged(object sender, RoutedEventArgs e)
		{
			TextBox tb = sender as TextBox;
			if (tb != null && tb.Text != tb.SelectedText) // not perfect but good
				tb.SelectAll();
		}
	}
}
