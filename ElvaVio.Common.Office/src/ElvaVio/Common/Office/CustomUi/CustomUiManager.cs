/*
 * Serves as the COM-visible ribbon callback target. The XML from GetCustomUI names these public
 * methods, and Office calls them with an IRibbonControl whose Id is looked up in Controls. The
 * getters prefer a control's delegate, then its stored value, then a fixed default, so an unknown
 * id yields empty text, no image, enabled and visible. The action callbacks log on entry and exit
 * and dispatch only to the matching control type. They run the delegate through ExecuteAction,
 * which passes exceptions to UnhandledExceptionHandler when a subclass supplies one.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
namespace ElvaVio.Common.Office.CustomUi
{
    [ComVisible(true)]
    public abstract class CustomUiManager : IRibbonExtensibility
    {
        /// <summary>
        /// Every callback resolves control.Id against this collection, so a control missing from it
        /// gets only the default answers.
        /// </summary>
        protected OfficeControlCollection Controls { get; } = new OfficeControlCollection();

        /// <summary>
        /// Called at startup to get the custom UI XML
        /// </summary>
        /// <param name="RibbonID">The ribbon ID</param>
        /// <returns>The XML file</returns>
        public abstract string GetCustomUI(string RibbonID);

        /// <summary>
        /// Null by default, and then exceptions from action delegates go straight back to the
        /// Office caller.
        /// </summary>
        protected virtual Action<Exception> UnhandledExceptionHandler => null;

        public string GetLabel(IRibbonControl control)
        {
            if (control == null)
            {
                throw new ArgumentNullException(nameof(control));
            }

            var officeControl = Controls.GetControl(control.Id);
            // Example: a GetLabel delegate that returns null falls through to the stored Label. If
            // that is also null, the result is an empty string.
            return officeControl?.GetLabel?.Invoke() ?? officeControl?.Label ?? string.Empty;
        }

        public string GetScreenTip(IRibbonControl control)
        {
            if (control == null)
            {
                throw new ArgumentNullException(nameof(control));
            }

            var officeControl = Controls.GetControl(control.Id);
            return officeControl?.GetScreenTip?.Invoke() ?? officeControl?.ScreenTip ?? string.Empty;
        }

        public string GetSuperTip(IRibbonControl control)
        {
            if (control == null)
            {
                throw new ArgumentNullException(nameof(control));
            }

            var officeControl = Controls.GetControl(control.Id);
            return officeControl?.GetSuperTip?.Invoke() ?? officeControl?.SuperTip ?? string.Empty;
        }
        
        public Bitmap GetImage(IRibbonControl control)
        {
            if (control == null)
            {
                throw new ArgumentNullException(nameof(control));
            }

            var officeControl = Controls.GetControl(control.Id);
            // No default here, so an unknown id or a control without a bitmap returns null.
            return officeControl?.Image;
        }

        public bool GetEnabled(IRibbonControl control)
        {
            if (control == null)
            {
                throw new ArgumentNullException(nameof(control));
            }

            var officeControl = Controls.GetControl(control.Id);
            // Both a missing control and a control without an IsEnabled delegate count as enabled.
            return officeControl?.IsEnabled?.Invoke() ?? true;
        }

        public bool GetVisible(IRibbonControl control)
        {
            if (control == null)
            {
                throw new ArgumentNullException(nameof(control));
            }

            var officeControl = Controls.GetControl(control.Id);
            return officeControl?.IsVisible?.Invoke() ?? true;
        }

        public void PerformAction(IRibbonControl control)
        {
            if (control == null)
            {
                throw new ArgumentNullException(nameof(control));
            }

            Logger.WriteVerbose("PerformAction has begun for control " + control.Id);
            
            // Only Button instances with an OnAction are run. Pressable controls come in through
            // PerformPressAction instead.
            if (Controls.GetControl(control.Id) is Button button && button.OnAction != null)
            {
                ExecuteAction(() => button.OnAction());
            }
            
            Logger.WriteVerbose("PerformAction has ended for control " + control.Id);
        }

        public void PerformCommand(IRibbonControl control, ref bool cancelDefault)
        {
            if (control == null)
            {
                throw new ArgumentNullException(nameof(control));
            }

            Logger.WriteVerbose("PerformCommand has begun for control " + control.Id);
           
            if (Controls.GetControl(control.Id) is CommandControl commandControl)
            {
                // cancelDefault changes only for a CommandControl. When a handled exception is
                // swallowed, the result is false.
                cancelDefault = ExecuteAction(() => commandControl.OnPerformCommand());
            }
            
            Logger.WriteVerbose("PerformCommand has ended for control " + control.Id);
        }

        public void PerformPressAction(IRibbonControl control, bool isPressed)
        {
            if (control == null)
            {
                throw new ArgumentNullException(nameof(control));
            }

            Logger.WriteVerbose("PerformPressAction has begun for control " + control.Id);
           
            if (Controls.GetControl(control.Id) is PressableControl button && button.OnAction != null)
            {
                ExecuteAction(() => button.OnAction(isPressed));
            }

            Logger.WriteVerbose("PerformPressAction has ended for control " + control.Id);
        }

        public bool GetPressed(IRibbonControl control)
        {
            if (control == null)
            {
                throw new ArgumentNullException(nameof(control));
            }

            var button = Controls.GetControl(control.Id) as PressableControl;
            // Returns false for an unknown id, a non-pressable control, or a control with no
            // IsPressed delegate.
            return button != null && button.IsPressed != null && button.IsPressed();
        }

        /// <summary>
        /// With a handler set, each exception is reported first. Critical ones are then rethrown
        /// with their stack intact, and all others are swallowed.
        /// </summary>
        private void ExecuteAction(Action action)
        {
            if (UnhandledExceptionHandler != null)
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    UnhandledExceptionHandler(ex);
                    if (ex.IsCriticalException())
                    {
                        throw;
                    }
                }
            }
            else
            {
                action();
            }
        }

        private bool ExecuteAction(Func<bool> action)
        {
            if (UnhandledExceptionHandler != null)
            {
                try
                {
                    return action();
                }
                catch (Exception ex)
                {
                    UnhandledExceptionHandler(ex);
                    if (ex.IsCriticalException())
                    {
                        throw;
                    }

                    // A swallowed failure reports false to the caller.
                    return false;
                }
            }
            
            // Without a handler, exceptions reach the caller unchanged.
            return action();
        }
    }
}
