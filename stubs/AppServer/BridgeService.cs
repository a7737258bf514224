// Stand-in for the application server's service: what one session (one connection) answers, with the
// users given at start and the tables that all connections share. It has no database.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KNmParpuBD.ServiceReference;

namespace AppServer
{
    public class BridgeService : IBridgeWcfService
    {
        readonly IDictionary<string, string> users;
        readonly Dictionary<string, List<object>> tables;
        object company;

        public BridgeService(IDictionary<string, string> users, Dictionary<string, List<object>> tables)
        {
            this.users = users;
            this.tables = tables;
        }

        /// <summary>The user of the last successful login on this session, null before it.</summary>
        public string User { get; private set; }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (pDataIN != null && pDataIN.Length > 1 && pDataIN[0] is string user
                && users.TryGetValue(user, out string password) && Equals(password, pDataIN[1]))
            {
                User = user;
                pDataOUT = new object[] { user };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Usuario o clave no válidos";
            return 1;
        }

        public DateTime BuscarFechaServidor() => DateTime.Now;

        public void AsignaEmpresa(object[] pDataIN) => company = pDataIN[0];

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new[] { company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public int GenerarRMT(object[] pDataIN) => pDataIN.Length;

        public void ActualizarSalidas(string pStCodProg)
        {
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(p => (object)(p + " " + pStParams)).ToArray();
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            lock (tables)
            {
                if (!tables.ContainsKey(ProviderName)) tables[ProviderName] = new List<object>();
                tables[ProviderName].AddRange((object[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] rows = Table(ProviderName);
            if (Count >= 0) rows = rows.Take(Count).ToArray();
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_GetProviderNames()
        {
            lock (tables)
            {
                return string.Join(",", tables.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData) => Table(ProviderName).Length;

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData) => Row;

        public object AS_DataRequest(string ProviderName, object[] Data) => Data;

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            OwnerData = CommandText;
        }

        object[] Table(string name)
        {
            lock (tables)
            {
                if (!tables.TryGetValue(name, out List<object> rows)) throw new FaultException("Proveedor desconocido: " + name);
                return rows.ToArray();
            }
        }
    }
}
