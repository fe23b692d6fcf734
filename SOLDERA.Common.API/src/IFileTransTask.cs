/*
 * Declares a file transfer task with connection testing, input and output steps and three settable
 * work paths, plus a discovery contract initialised from a string.
 */
using SOLDERA.Common.API.APIStack;

namespace SOLDERA.Common.API
{
    public interface IFileTransTask
    {
        string TestConnection(IBussinessService bussinessService, object dto);
        string WorkPathSourceCopy { get; set; }
        string WorkPathExtract { get; set; }
        string WorkPathOverwrite { get; set; }
        void Input(object dto);
        void Output(object dto);
    }


    public interface IDiscover
    {
        void Init<T>(string discoverInfo);
        bool IsDiscovered { get; }
        T GetDiscoverInfo<T>();
    }

}
