namespace System.Windows.Threading
{
    /// <summary>
    /// Runs UI work from any thread: at once on the UI thread, otherwise queued on its dispatcher.
    /// </summary>
    public static class SmartDispatcher
    {
        public static void BeginInvoke(Action a)
        {
            Dispatcher dispatcher = Deployment.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                a();
            }
            else
            {
                dispatcher.BeginInvoke(a);
            }
        }
    }
}
