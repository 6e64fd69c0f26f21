namespace InstHostWpf.Forms
{
    /// <summary>
    /// A page of the installation window, shown and driven by PageControl.
    /// </summary>
    public interface IPage
    {
        /// <summary>
        /// True when DoWork has to run after the page is shown.
        /// </summary>
        bool IsWorkNeeded();

        /// <summary>
        /// Runs on a worker thread after the page is shown.
        /// </summary>
        void DoWork();

        void Pause();

        void Continue();

        /// <summary>
        /// Runs on the window's dispatcher before the page is shown.
        /// </summary>
        void Prepare(object param = null);
    }
}
