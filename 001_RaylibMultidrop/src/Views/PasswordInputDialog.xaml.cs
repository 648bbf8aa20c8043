/*
 * Modal prompt that shows a question and a masked answer box prefilled with a default. OK sets
 * DialogResult to true, and Answer reads the box's current password.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Raylib.Multidrop.Properties;

namespace Raylib.Multidrop.Views
{
	public partial class PasswordInputDialog : Window
    {
        public String Answer { get { return txtAnswer.Password; } }

        public PasswordInputDialog(String question, String defaultAnswer = "")
        {
            InitializeComponent();

            lblQuestion.Content = question;
            txtAnswer.Password = defaultAnswer;
            Title = string.Empty;
        }

        private void btnDialogOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        /// <summary>
        /// Selecting everything once the window is rendered lets typing replace the default answer.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            txtAnswer.SelectAll();
            txtAnswer.Focus();
        }
    }
}
