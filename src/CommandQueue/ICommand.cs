namespace Torrimex.Navsuite.CommandQueue
{
    /// <summary>
    /// A unit of work run by the model server (or the data cache server).
    /// </summary>
    public interface ICommand
    {
        object Execute();
    }
}
