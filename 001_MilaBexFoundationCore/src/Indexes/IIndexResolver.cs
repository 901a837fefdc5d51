/*
 * Declares one lookup returning the index core name for the current context.
 */
namespace MilaBex.Foundation.Core.Indexes
{
    public interface IIndexResolver
    {
        string GetCurrentIndexCoreName();
    }
}
