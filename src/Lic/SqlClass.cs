using System.Data;
using System.Drawing;
using System.IO;

namespace Lic
{
    /// <summary>
    /// Runs queries on the ADO.NET connection that the calling program hands in.
    /// </summary>
    public class SqlClass
    {
        IDbConnection dbConnection;

        public SqlClass(IDbConnection connection)
        {
            dbConnection = connection;
        }

        /// <summary>
        /// Runs sSql with the staff id bound as @id and reads the first column of the first row as
        /// the image's bytes. No row or no bytes leaves img null.
        /// </summary>
        public void GetImageId(string sSql, uint SId, ref Image img)
        {
            bool bOpened = dbConnection.State != ConnectionState.Open;
            if (bOpened)
                dbConnection.Open();
            try
            {
                using (IDbCommand cmd = dbConnection.CreateCommand())
                {
                    cmd.CommandText = sSql;
                    IDbDataParameter par = cmd.CreateParameter();
                    par.ParameterName = "@id";
                    par.Value = (long)SId;
                    cmd.Parameters.Add(par);
                    using (IDataReader rd = cmd.ExecuteReader())
                    {
                        byte[] data = rd.Read() && !rd.IsDBNull(0) ? rd.GetValue(0) as byte[] : null;
                        if (data != null && data.Length > 0)
                            img = Image.FromStream(new MemoryStream(data));
                    }
                }
            }
            finally
            {
                if (bOpened)
                    dbConnection.Close();
            }
        }
    }
}
