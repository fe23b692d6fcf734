/*
 * Declares a file transfer task whose input and output steps receive their work paths as arguments
 * instead of properties.
 */
namespace SOLDERA.Common.API.StreamAdapter.NormTransform
{
    public interface INormFileTransTask 
    {
        string TestConnection(IBussinessService bussinessService, object dto);
        void Input(object dto, string workPathSourceCopy, string workPathExtract);
        void Output(object dto, string workPathSourceCopy, string workPathOverwrite);
    }
}
