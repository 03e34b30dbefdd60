namespace SeldaVik.API
{
    /// <summary>
    /// Interface for nodes exposing a dynamic inlet.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IInletNode<TPinFactory> where TPinFactory : IPinFactory
    {
        /// <summary>
        /// The factory type is fixed by TPinFactory, constrained to IPinFactory.
        /// </summary>
        void SetSubPinFactory(TPinFactory pinfactory);
    }
}
