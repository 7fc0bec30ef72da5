using System;

namespace Telvevan.Core.Presentation
{
    /// <summary>
    /// A view model of a child window: it gets the window's payload when its view is loaded (and again when a
    /// reused window gets a new one), and closes the window with a result.
    /// </summary>
    public abstract class PopupViewModel : ViewModelBase
    {
        protected PopupViewModel(IServiceContainer container) : base(container) { }

        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();
            if (ViewContainer is ChildWindowViewmodel window)
            {
                window.PayloadReplaced -= Window_PayloadReplaced;
                window.PayloadReplaced += Window_PayloadReplaced;
            }
            OnSetpayload(ViewContainer?.Payload);
        }

        private void Window_PayloadReplaced(object sender, EventArgs e) => OnSetpayload(((IViewContainer)sender).Payload);

        protected virtual void OnSetpayload(object payload) { }

        /// <summary>Closes the window; a payload given becomes the window's result payload.</summary>
        protected void Close(bool? result, object payload = null)
        {
            if (payload != null) ViewContainer.Payload = payload;
            ViewContainer.Close(result);
        }
    }
}
