/*
 * Turns the ini file at the given path into an IForm32Result.
 */
namespace Formulation.Formulation703
{
    public interface IForm32ResultsParser
    {
        IForm32Result ParseResults(string iniPath);
    }
}
