/*
 * Drives MainWindow's progress controls. LoadProgressBar sets a step count, and each NextProgress
 * call advances the bar by 100 / step percent (capped at 100), shows the task as the current step,
 * appends it to the detail log, and enables the finish button once the bar reaches 100. Finish
 * forces that end state directly.
 */
using System;
using System.Windows;

namespace Edit_Python_IIS_Configurator
{
    internal class ProgressPage
    {
        private MainWindow p;
        private int step;
        private int now;
        public ProgressPage(MainWindow p)
        {
            this.p = p;
        }
        public void LoadProgressBar(int stp)
        {
            step = stp;
            now = 0;
        }
        /// <summary>
        /// LoadProgressBar must run first, because with step 0 the integer division throws.
        /// Remainders are dropped: step 3 gives 33 per call and 99 after three calls, so the button
        /// stays disabled until Finish.
        /// </summary>
        public bool NextProgress(string task)
        {
            // barre de progression
            now += (100 / step);
            if (now > 100)
            {
                now = 100;
            }
            p.pgbar.Value = now;
            // Affichage pas suivant
            NewTask(task);
            // Validation d'appuis du bouton
            EnabledFinish();

            return true;
        }
        private void EnabledFinish()
        {
            if (!p.finish.IsEnabled && p.pgbar.Value == 100)
            {
                p.finish.IsEnabled = true;
            }
        }
        public void Finish()
        {
            p.pgbar.Value = 100;
            p.finish.IsEnabled = true;
        }
        /// <summary>
        /// Switches between a 558-high window with the log shown and a 250-high window with it
        /// hidden; a Collapsed log is left as it is.
        /// </summary>
        public void ShowDetail()
        {
            if (p.detail_ligne.Visibility == Visibility.Hidden)
            {
                p.detail_ligne.Visibility = Visibility.Visible;
                p.Height = 558;
            }
            else if (p.detail_ligne.Visibility == Visibility.Visible)
            {
                p.detail_ligne.Visibility = Visibility.Hidden;
                p.Height = 250;
            }
        }
        private void NewTask(string task)
        {
            p.detail_ligne.AppendText(DateTime.Now.ToString("[yyyy-MM-dd HH:mm:ss] - ") + task + Environment.NewLine);
            p.name_step.Text = task;
        }
    }
}
