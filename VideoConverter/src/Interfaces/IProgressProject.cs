/*
 * Contract for a project run from a DoWork handler, exposing overall progress.
 */
using System.ComponentModel;

namespace VideoConverter.Interfaces
{
    public interface IProgressProject
    {
        bool Run(DoWorkEventArgs e);
        double CompleteProgress { get; }
    }
}
