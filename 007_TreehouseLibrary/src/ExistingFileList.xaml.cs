/*
 * A dialog window that lists files and asks a question, with Yes/No, OK and Cancel buttons whose
 * panels and text are exposed so the caller can set the message and choose which buttons appear.
 * Yes closes the dialog with a true result. The other buttons give false, and No also sets
 * NoButtonPressed so the caller can tell it apart from OK or Cancel.
 */
using System.Windows;
using System.Windows.Controls;

namespace TreehouseLibrary
{
  /// <summary>
  /// Interaction logic for ExistingFileList.xaml
  /// </summary>
  public partial class ExistingFileList : Window
  {
    /// <summary>
    /// Set only by the No button, this tells a deliberate No apart from the other false results.
    /// </summary>
    public bool NoButtonPressed { get; set; }
    
   
    public string FileListText
    {
      // The file list text is write-only, and the setter fills the FileList element.
      set { FileList.Text = value; }
    }

    public string FileMessageText
    {
      get { return FileMessage.Text; }
      set { FileMessage.Text = value; }
    }
    public string FileQuestionText
    {
      get { return FileQuestion.Text; }
      set { FileQuestion.Text = value; }
    }
    /// <summary>
    /// These accessors let the caller show or hide the button panels and the question for each use.
    /// </summary>
    public Button CancelButton { get { return cancelButton; } }
    public StackPanel YesNoPanel { get { return YesNoButtonPanel; } }
    public StackPanel OkPanel { get { return OkButtonPanel; } }
    public TextBlock FileQ { get { return FileQuestion; } }

    public ExistingFileList()
    {
      NoButtonPressed = false;
      InitializeComponent();
    }

    private void yeButton_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = true;
    }

    private void noButton_Click(object sender, RoutedEventArgs e)
    {
      NoButtonPressed = true;
      // Setting DialogResult closes a window shown with ShowDialog.
      DialogResult = false;
    }

    private void okButton_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = false;
    }

    private void cancelButton_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = false;
    }


  }
}
