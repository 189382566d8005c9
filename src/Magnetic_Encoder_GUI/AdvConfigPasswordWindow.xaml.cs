/*
 * Gates access behind a challenge-and-response dialog: the window shows a number drawn from a
 * fixed table and accepts only the password paired with it. The constructor fills the table and
 * picks the first challenge. The Enter button, or Return in the password box, compares the typed
 * text with the stored Password. A match marks bOK and closes with a true dialog result. A
 * mismatch shows a message and draws a new challenge, and closing without a match becomes hiding
 * with a false result.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Magnetic_Encoder_Programmer.Comms;

namespace Magnetic_Encoder_Programmer
{
    /// <summary>
    /// Interaction logic for AdvConfigPasswordWindow.xaml
    /// </summary>
    public partial class AdvConfigPasswordWindow : Window
    {
        /// <summary>
        /// Password paired with the code currently shown; replaced each time GenerateNewCode runs.
        /// </summary>
        string Password;
        /// <summary>
        /// Set only after a correct entry; the Closing handler uses it to tell a successful close
        /// from the user dismissing the window.
        /// </summary>
        bool bOK;
        /// <summary>
        /// Table of code and password pairs, filled once in the constructor and only read
        /// afterwards.
        /// </summary>
        private List<EntryCode> CodeList = new List<EntryCode>();

        public AdvConfigPasswordWindow()
        {
            InitializeComponent();

            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;        // Open Window at centre of screen

            // Each entry pairs the number shown to the user with the password that answers it;
            // lookup is by list index, so the order of these entries does not affect matching.
            this.CodeList.Add(new EntryCode(57, "CAAB"));
            this.CodeList.Add(new EntryCode(292, "ABBA"));
            this.CodeList.Add(new EntryCode(534, "BBAC"));
            this.CodeList.Add(new EntryCode(907, "BCBA"));
            this.CodeList.Add(new EntryCode(1246, "CBBA"));
            this.CodeList.Add(new EntryCode(1434, "BABA"));
            this.CodeList.Add(new EntryCode(1445, "BBCA"));
            this.CodeList.Add(new EntryCode(1543, "BACA"));
            this.CodeList.Add(new EntryCode(1551, "CBAA"));
            this.CodeList.Add(new EntryCode(1582, "AAAB"));
            this.CodeList.Add(new EntryCode(1745, "BBBB"));
            this.CodeList.Add(new EntryCode(1760, "CBBC"));
            this.CodeList.Add(new EntryCode(1817, "CCCC"));
            this.CodeList.Add(new EntryCode(1820, "ABBB"));
            this.CodeList.Add(new EntryCode(2220, "CACA"));
            this.CodeList.Add(new EntryCode(2338, "BABB"));
            this.CodeList.Add(new EntryCode(2538, "ABAC"));
            this.CodeList.Add(new EntryCode(2694, "CABC"));
            this.CodeList.Add(new EntryCode(2752, "ACBB"));
            this.CodeList.Add(new EntryCode(2784, "CBBB"));
            this.CodeList.Add(new EntryCode(3074, "AABB"));
            this.CodeList.Add(new EntryCode(3329, "BCAA"));
            this.CodeList.Add(new EntryCode(3497, "AABC"));
            this.CodeList.Add(new EntryCode(3513, "CCCB"));
            this.CodeList.Add(new EntryCode(3558, "CCBB"));
            this.CodeList.Add(new EntryCode(3660, "BCAB"));
            this.CodeList.Add(new EntryCode(4285, "ACBA"));
            this.CodeList.Add(new EntryCode(4537, "ABAA"));
            this.CodeList.Add(new EntryCode(4579, "AACC"));
            this.CodeList.Add(new EntryCode(4635, "BABC"));
            this.CodeList.Add(new EntryCode(4753, "CABA"));
            this.CodeList.Add(new EntryCode(4790, "CBCC"));
            this.CodeList.Add(new EntryCode(4808, "BACB"));
            this.CodeList.Add(new EntryCode(4818, "BCBB"));
            this.CodeList.Add(new EntryCode(4843, "CCAB"));
            this.CodeList.Add(new EntryCode(4846, "BBBA"));
            this.CodeList.Add(new EntryCode(4870, "CCBA"));
            this.CodeList.Add(new EntryCode(5090, "ABCB"));
            this.CodeList.Add(new EntryCode(5149, "CCAA"));
            this.CodeList.Add(new EntryCode(5182, "CABB"));
            this.CodeList.Add(new EntryCode(5187, "AACB"));
            this.CodeList.Add(new EntryCode(5393, "BBCB"));
            this.CodeList.Add(new EntryCode(5410, "CCCA"));
            this.CodeList.Add(new EntryCode(5694, "BBAB"));
            this.CodeList.Add(new EntryCode(5894, "AABA"));
            this.CodeList.Add(new EntryCode(6131, "AACA"));
            this.CodeList.Add(new EntryCode(6339, "ABCA"));
            this.CodeList.Add(new EntryCode(6378, "CBCA"));
            this.CodeList.Add(new EntryCode(6400, "AAAC"));
            this.CodeList.Add(new EntryCode(6465, "ACAC"));
            this.CodeList.Add(new EntryCode(6587, "BBAA"));
            this.CodeList.Add(new EntryCode(6673, "BACC"));
            this.CodeList.Add(new EntryCode(6720, "BAAB"));
            this.CodeList.Add(new EntryCode(6759, "AAAA"));
            this.CodeList.Add(new EntryCode(6761, "ABAB"));
            this.CodeList.Add(new EntryCode(6910, "BBBC"));
            this.CodeList.Add(new EntryCode(7249, "BCBC"));
            this.CodeList.Add(new EntryCode(7483, "BAAA"));
            this.CodeList.Add(new EntryCode(7503, "CCBC"));
            this.CodeList.Add(new EntryCode(7600, "ACCA"));
            this.CodeList.Add(new EntryCode(7857, "CACC"));
            this.CodeList.Add(new EntryCode(7871, "ACAB"));
            this.CodeList.Add(new EntryCode(8044, "BCCC"));
            this.CodeList.Add(new EntryCode(8404, "CAAA"));
            this.CodeList.Add(new EntryCode(8415, "CBAB"));
            this.CodeList.Add(new EntryCode(8468, "CACB"));
            this.CodeList.Add(new EntryCode(8580, "ACAA"));
            this.CodeList.Add(new EntryCode(8582, "CBAC"));
            this.CodeList.Add(new EntryCode(8656, "BAAC"));
            this.CodeList.Add(new EntryCode(8718, "ABCC"));
            this.CodeList.Add(new EntryCode(8855, "BCCB"));
            this.CodeList.Add(new EntryCode(8860, "CBCB"));
            this.CodeList.Add(new EntryCode(8973, "CCAC"));
            this.CodeList.Add(new EntryCode(9402, "BCCA"));
            this.CodeList.Add(new EntryCode(9540, "BBCC"));
            this.CodeList.Add(new EntryCode(9617, "BCAC"));
            this.CodeList.Add(new EntryCode(9701, "CAAC"));
            this.CodeList.Add(new EntryCode(9710, "ACCB"));
            this.CodeList.Add(new EntryCode(9739, "ACCC"));
            this.CodeList.Add(new EntryCode(9825, "ABBC"));
            this.CodeList.Add(new EntryCode(9864, "ACBC"));

            // The first challenge is picked here so that Password is set before the Enter handler
            // can compare against it.
            GenerateNewCode();
        }

        void GenerateNewCode()
        {
            // The seed is the current millisecond, 0 to 999, so each call starts a fresh generator
            // from that value.
            Random Rand = new Random(DateTime.Now.Millisecond); // Initialise random number generator with millisecond value from time 
            int CodeIndex = Rand.Next(0, CodeList.Count - 1);
            // The shown code and the expected password come from the same entry, which keeps the
            // challenge and its answer matched.
            TxtAdvancedConfigPasswordCode.Text = CodeList[CodeIndex].Code.ToString();
            Password = CodeList[CodeIndex].Password;
        }

        private void BtnAdvancedConfigPasswordEnter_Click(object sender, RoutedEventArgs e)
        {
            // Both sides are upper-cased, so letter case is ignored; typing the password in lower
            // case still matches.
            if (Password.ToUpper() == TxtAdvConfigPassword.Password.ToUpper())
            {
                // bOK is set before DialogResult so that the Closing handler raised by the close
                // lets it go through.
                Visibility = Visibility.Hidden;
                // Clearing the box keeps the entered text from staying in the control after the
                // window is hidden.
                TxtAdvConfigPassword.Clear();
                bOK = true;

                DialogResult = true;
            }
            else
            {
                MessageBox.Show("Please enter correct password.", "Authentication Error", MessageBoxButton.OK, MessageBoxImage.Information);
                // A failed attempt replaces the challenge with a new random pick, so the old
                // answer only works again if the same entry is drawn.
                GenerateNewCode();
            }
        }

        private void verifyConfigForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Any close before a correct entry, such as the title bar button, is cancelled and
            // becomes hiding with a false dialog result, so the window instance survives.
            if (bOK == false)
            {
                Visibility = Visibility.Hidden;
                e.Cancel = true;

                DialogResult = false;
            }
        }

        /// <summary>
        /// Small value type holding one challenge number and its answer.
        /// </summary>
        private struct EntryCode
        {
            public int Code;
            public string Password;

            public EntryCode(int NewCode, string NewPassword)
            {
                Code = NewCode;
                Password = NewPassword;
            }
        }

        private void TxtAdvConfigPassword_KeyDown(object sender, KeyEventArgs e)
        {
            // Return acts like pressing Enter; null sender and args are fine because the click
            // handler reads neither.
            if (e.Key == Key.Return) BtnAdvancedConfigPasswordEnter_Click(null, null);
        }


    }
}
