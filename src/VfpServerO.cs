/*
 * Runs a named stored procedure on an OLE DB data source with two text parameters. It returns
 * either the rows as a DataSet or the first value of the first row as a string. Failures are not
 * thrown: they set Merror and return an empty DataSet or a message string. Each call opens and
 * closes its own connection and runs a plain select first, and a failure there stops the call.
 * IsProcedureName gates the name because it is joined into the command text.
 */
using System;

using System.Data.OleDb;
using System.Diagnostics;
using System.Data;
using System.IO;

public class VfpServerO
{
    /// <summary>
    /// Fixed by the constructor and never changed afterwards. Every call builds a new connection
    /// from it.
    /// </summary>
    private string conStr;
    private string _merror;
    /// <summary>
    /// Stays empty in this class. With a non-empty RetString, StoreFile therefore returns just the
    /// file name, e.g. "report.txt" for "out\report.txt".
    /// </summary>
    private string filePath = "";

    /// <summary>
    /// EventLog 
    /// </summary>
    private EventLog Log = null;

    /// <summary>
    /// Set up connection
    /// </summary>
    public VfpServerO()
    {
        conStr = "Provider=VFPOLEDB.1;" +
        @"Data Source=\\fileserver.example\d\shared\app2006\data;" +
        "Collating Sequence=MACHINE";
    }

    /// <summary>
    /// Test if the interface reaches Com server
    /// </summary>
    /// <param name="MethodName"></param>
    /// <param name="RequestParameter"></param>
    /// <returns></returns>
    public string Test(string MethodName, string RequestParameter)
    {
        // ("Ping", "1") returns "Ping1"; nothing reaches the database.
        return (MethodName + RequestParameter);
    }

    /// <summary>
    /// Return result as Dataset
    /// </summary>
    /// <param name="MethodName"></param>
    /// <param name="RequestParameter1"></param>
    /// <param name="RequestParameter2"></param>
    /// <returns></returns>
    public DataSet StoreDataSet(string MethodName, string RequestParameter1, string RequestParameter2)
    {
        DataSet ds = new DataSet();

        if (!IsProcedureName(MethodName))
        {
            Merror = "Invalid procedure name " + MethodName;
            return ds;
        }

        OleDbConnection conn = new OleDbConnection(conStr);
        OleDbCommand comm = new OleDbCommand("select * from pgp", conn);
        // "ReturnResult" becomes "ReturnResult(?, ?)". OLE DB binds these placeholders by
        // position, so exactly two parameters are added, in order.
        string strCmm = MethodName + "(?, ?)";
        OleDbCommand procComm = new OleDbCommand(strCmm, conn);
        procComm.CommandType = CommandType.StoredProcedure;
        AddTextParameters(procComm, RequestParameter1, RequestParameter2);

        OleDbDataReader rd = null;

        try
        {
            conn.Open();
        }
        catch (Exception ex)
        {
            Merror = ex.Message + " Can not open conn.";
            return ds;
        }

        // The procedure runs only after this select succeeds, and rd is then reassigned to the
        // procedure's reader.
        try
        {
            rd = comm.ExecuteReader();
        }
        catch (Exception ex)
        {
            Merror = ex.Message + " Can not read " + MethodName + " " + RequestParameter1 + "  " + conn;
            conn.Close();
            return ds;
        }
        comm.Dispose();

        try
        {
            rd = procComm.ExecuteReader();
        }
        catch (Exception ex)
        {
            Merror = ex.Message + " Can not execute " + MethodName + " " + RequestParameter1 + "  " + conn;
            rd.Dispose();
            conn.Close();
            return ds;
        }

        try
        {
            DataTable dt = new DataTable();
            dt.TableName = "Orders";
            // Load consumes the whole reader. On any failure the DataSet is returned as it stands,
            // with Merror set.
            dt.Load(rd);
            ds.Tables.Add(dt);
        }
        catch (Exception ex)
        {
            Merror = ex.Message + " Can not load ds " + MethodName + " " + RequestParameter1 + "  " + conn;
            rd.Dispose();
            conn.Close();
            return ds;
        }
        rd.Dispose();
        conn.Close();

        return ds;
    }

    /// <summary>
    /// Store multi-format file, then return the file path
    /// </summary>
    /// <param name="MethodName"></param>
    /// <param name="RequestParameter1"></param>
    /// <param name="RequestParameter2"></param>
    /// <returns></returns>
    public string StoreFile(string MethodName, string RequestParameter1, string RequestParameter2, string RetString)
    {
        // Errors come back as the return value itself, so the caller gets a message string where a
        // result was expected.
        if (!IsProcedureName(MethodName))
        {
            Merror = "Invalid procedure name " + MethodName;
            return Merror;
        }

        OleDbConnection conn = new OleDbConnection(conStr);
        OleDbCommand comm = new OleDbCommand("select * from pgp", conn);

        string strCmm = MethodName + "(?, ?)";
        OleDbCommand procComm = new OleDbCommand(strCmm, conn);
        procComm.CommandType = CommandType.StoredProcedure;
        AddTextParameters(procComm, RequestParameter1, RequestParameter2);

        OleDbDataReader rd = null;
        string retStr = "";

        try
        {
            conn.Open();
        }
        catch (Exception ex)
        {
            Merror = ex.Message + " Can not open conn.";
            return ex.Message + " Can not open conn.";
        }

        try
        {
            rd = comm.ExecuteReader();
        }
        catch (Exception ex)
        {
            Merror = ex.Message + " Can not read " + MethodName + " " + RequestParameter1 + "  " + conn;
            conn.Close();
            return ex.Message + " Can not read " + MethodName + " " + RequestParameter1 + "  " + conn;
        }
        comm.Dispose();

        try
        {
            rd = procComm.ExecuteReader();
            // Only column 0 of the first row is read. With no rows, rd[0] throws and the message
            // is returned with the "from:open data:" prefix, without setting Merror.
            rd.Read();
            retStr = rd[0].ToString();
        }
        catch (Exception ex)
        {
            rd.Dispose();
            conn.Close();
            return "from:open data:" + ex.Message;
        }
        rd.Dispose();

        conn.Close();

        if (RetString != string.Empty)
        {
            FileInfo fi = new FileInfo(retStr);
            retStr = this.filePath + fi.Name;
        }
        return retStr;
    }

    /// <summary>
    /// Bind the two request values to the positional placeholders of the call
    /// </summary>
    private static void AddTextParameters(OleDbCommand command, string value1, string value2)
    {
        // Null becomes "", so both placeholders always get a value.
        command.Parameters.Add("p1", OleDbType.Char).Value = value1 ?? "";
        command.Parameters.Add("p2", OleDbType.Char).Value = value2 ?? "";
    }

    /// <summary>
    /// A procedure name is a plain identifier: a letter or underscore followed by letters, digits or underscores
    /// </summary>
    private static bool IsProcedureName(string name)
    {
        // "ReturnResult" passes. "1abc" fails on its first character, "Ret;x" fails at ';', and
        // null or "" fails at once.
        if (string.IsNullOrEmpty(name) || !(char.IsLetter(name[0]) || name[0] == '_'))
            return false;
        foreach (char c in name)
        {
            if (!(char.IsLetterOrDigit(c) || c == '_'))
                return false;
        }
        return true;
    }

    /// <summary>
    /// Only failures write it, so after a success it still holds the previous message.
    /// </summary>
    public string Merror
    {
        get { return _merror; }
        set {_merror = value; }
    }
}
