/*
 * Three small interfaces: one exposes a held Drivee object, one accepts an object through Inject,
 * and one reports an extrusion flag.
 */
using System;
using System.Data.SqlClient;
using SOLDERA.XSF.TORLENO.Common.MetaModel;
using SOLDERA.XSF.TORLENO.Common.ObjModel;

namespace SOLDERA.API.TORLENO.StatementUp
{
    public interface IDriver
    {
        object Drivee { get; }
    }

    public interface IDriverInject
    {
        void Inject(Object drivee);
    }

    public interface IExtrusable
    {
        bool IsExtrusion { get; }
    }
}
