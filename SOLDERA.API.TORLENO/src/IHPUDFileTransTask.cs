/*
 * Contract with a connection test plus input and output steps, each taking an untyped settings
 * object and work paths.
 */
using SOLDERALoggerforNet;
namespace SOLDERA.API.TORLENO
{
    public interface IHPUDFileTransTask
    {
        string TestConnection(object dto);
        void Input(object dto, string workPathSourceCopy, string workPathExtract);
        void Output(object dto, string workPathSourceCopy, string workPathOverwrite);
    }
}
