/*
 * Base window for wizard pages: it enforces a minimum size, declares navigation events, and lets
 * callers detach the page content, while subclasses supply the two abstract boolean checks.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Wizard
{
    public abstract class MibelixWizardPage:Window
    {
        public event EventHandler BtnBackClicked;
        public event EventHandler BtnForwardClicked;
        public event EventHandler BtnCloseClicked;
        public event EventHandler BtnFinishClicked;

        public MibelixWizardPage()
        {
            this.MinHeight = 500;
            this.MinWidth = 780;
        }
        public object GetGridChild()
        {

            // Removing the content from this window's logical tree frees it to join another
            // parent's logical tree, while Content still references it.
            base.RemoveLogicalChild(this.Content);
            return this.Content;

        }
        public void RemoveLogicalChild()
        {
            base.RemoveLogicalChild(this.Content);
        }
        public void SetHeader(string sText)
        {
            
        }
        public abstract bool Plausi();
        public abstract bool OnLoad();
    }
}
