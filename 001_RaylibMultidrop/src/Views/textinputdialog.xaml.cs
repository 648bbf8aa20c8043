/*
 * Modal prompt that shows a question with a prefilled answer and exposes the text typed as Answer.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Raylib.Multidrop.Views
{
    /// <summary>
    /// Interaction logic for TextInputDialog.xaml
    /// </summary>
    public partial class TextInputDialog : Window
    {
        public TextInputDialog(string question, string defaultAnswer = "")
        {
            InitializeComponent();
            lblQuestion.Content = question;
            txtAnswer.Text = defaultAnswer;
            this.Title = string.Empty;
        }

        private void btnDialogOk_Click(object sender, RoutedEventArgs e)
        {
            // For a window opened with ShowDialog, setting DialogResult closes it and makes
            // ShowDialog return true.
            this.DialogResult = true;
        }

        void Window_ContentRendered(object sender, EventArgs e)
        {
            // Selecting the default text once the window is drawn means typing replaces it.
            txtAnswer.SelectAll();
            txtAnswer.Focus();
        }

        public string Answer
        {
            // Reads the text box directly, so the value is whatever it holds at the moment of
            // reading.
            get { return txtAnswer.Text; }
        }
    }
}
