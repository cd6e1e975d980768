/*
 * Drives the menus in front of the game. The practice-type menu, the times-table picker and the
 * game view share one grid, and only one is shown at a time by toggling Visibility. Choosing a
 * type installs a new question generator in the game view and starts play at once, except for
 * multiplication. Multiplication first shows the picker, whose play button passes the checked
 * tables to the generator and then starts the game. When the game view raises Reset, the type menu
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace FlashCards
{
    public partial class MainPage : UserControl
    {
        public MainPage()
        {
            InitializeComponent();
            gameView.Reset += new EventHandler<EventArgs>(gameView_Reset);
        }

        private void gameView_Reset(object sender, EventArgs e)
        {
            // The times-table picker is already collapsed by this point, so only the type menu
            // needs showing.
            gameView.Visibility = System.Windows.Visibility.Collapsed;
            typeMenu.Visibility = System.Windows.Visibility.Visible;
        }

        private void clickToPlayButton_Click(object sender, RoutedEventArgs e)
        {
            multiplesMenu.Visibility = System.Windows.Visibility.Collapsed;
            gameView.Visibility = System.Windows.Visibility.Visible;

            // Tables must be set before StartGame. SetMultiples discards the cards built from the
            // default tables 1 to 9 when the generator was created.
            gameView.SetMultiples(getMultiples());
            gameView.StartGame();
        }

        /// <summary>
        /// Returns the checked tables in ascending order. For example, with 3 and 7 checked the
        /// result is {3, 7}.
        /// </summary>
        private int[] getMultiples()
        {
            var list = new List<int>();

            // IsChecked is a nullable bool, so comparing with true treats null as unchecked.
            if (m1.IsChecked == true)
            {
                list.Add(1);
            }
            if (m2.IsChecked == true)
            {
                list.Add(2);
            }
            if (m3.IsChecked == true)
            {
                list.Add(3);
            }
            if (m4.IsChecked == true)
            {
                list.Add(4);
            }
            if (m5.IsChecked == true)
            {
                list.Add(5);
            }
            if (m6.IsChecked == true)
            {
                list.Add(6);
            }
            if (m7.IsChecked == true)
            {
                list.Add(7);
            }
            if (m8.IsChecked == true)
            {
                list.Add(8);
            }
            if (m9.IsChecked == true)
            {
                list.Add(9);
            }
            if (m10.IsChecked == true)
            {
                list.Add(10);
            }
            if (m11.IsChecked == true)
            {
                list.Add(11);
            }
            if (m12.IsChecked == true)
            {
                list.Add(12);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Shared Click handler for all six practice-type buttons, which it tells apart by sender.
        /// The Time me choice is read here, once per selection.
        /// </summary>
        private void buttonAddition_Click(object sender, RoutedEventArgs e)
        {
            gameView.TimeMe = checkBoxTimeMe.IsChecked == true;
            typeMenu.Visibility = Visibility.Collapsed;

            if (sender == buttonMultiplication)
            {
                // The game is not started here. clickToPlayButton_Click starts it once the tables
                // are chosen.
                gameView.QuestionGenerator = new MultiplicationQuestionGenerator();
                multiplesMenu.Visibility = Visibility.Visible;
            }
            else if (sender == buttonSubtraction)
            {
                gameView.QuestionGenerator = new SubtractionQuestionGenerator();
                multiplesMenu.Visibility = Visibility.Collapsed;
                // The remaining branches differ only in the generator they install.
                gameView.Visibility = Visibility.Visible;
                gameView.StartGame();
            }
            else if (sender == buttonAddition)
            {
                gameView.QuestionGenerator = new AdditionQuestionGenerator();
                multiplesMenu.Visibility = Visibility.Collapsed;
                gameView.Visibility = Visibility.Visible;
                gameView.StartGame();
            }
            else if (sender == buttonRounding)
            {
                gameView.QuestionGenerator = new RoundingQuestionGenerator();
                multiplesMenu.Visibility = Visibility.Collapsed;
                gameView.Visibility = Visibility.Visible;
                gameView.StartGame();
            }
            else if (sender == buttonDivision)
            {
                gameView.QuestionGenerator = new DivisionQuestionGenerator();
                multiplesMenu.Visibility = Visibility.Collapsed;
                gameView.Visibility = Visibility.Visible;
                gameView.StartGame();
            }
            else if (sender == buttonNegatives)
            {
                gameView.QuestionGenerator = new NegativeQuestionGenerator();
                multiplesMenu.Visibility = Visibility.Collapsed;
                gameView.Visibility = Visibility.Visible;
                gameView.StartGame();
            }
        }

        private void buttonCheckAll_Click(object sender, RoutedEventArgs e)
        {
            // The same twelve boxes, in the same order, that getMultiples reads.
            var list = new List<CheckBox>() { m1, m2, m3, m4, m5, m6, m7, m8, m9, m10, m11, m12 };

            foreach (var m in list)
            {
                m.IsChecked = true;
            }
        }

        private void buttonUncheck_Click(object sender, RoutedEventArgs e)
        {
            var list = new List<CheckBox>() { m1, m2, m3, m4, m5, m6, m7, m8, m9, m10, m11, m12 };

            foreach (var m in list)
            {
                m.IsChecked = false;
            }
        }
    }
}
