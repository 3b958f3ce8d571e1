/*
 * Runs database queries from the script language through a DbClient built from configuration
 * settings at construction. Execute connects on each call. A query returns the result rows as XML,
 * loaded through an XML document object, or false when no rows come back. A non-query returns
 * true. Database and connection failures become ApplicationExceptions.
 */
using System;
using System.Configuration;
using System.Data;
using DbServices;
using GenericUtilities;

namespace WelmeRa
{
    public class SilBuiltInDatabaseObject : SilBuiltInBase
    {
        //////////////////////////////
        //
        private DbClient _db;

        //////////////////////////////
        //
        public
        SilBuiltInDatabaseObject(int id, SilRuntimeBase runtime) : base(id, runtime)
        {
            _objectType = TokenType.type_database_object;
            var value = _runtime.RandomNumbers.Next();
            _registeredKey = String.Format("database_object_{0}", value);

            // Stays false unless a db_type setting is found below.
            _initialized = false;
            this.SetLock();

            // a missing setting reads as empty, and leaves the object uninitialized
            string dbType = Utilities.GetConfigString("db_type", "", false);
            if (dbType.Length > 0)
            {
                _db = new DbClient(Utilities.TranslateText(dbType,null, 0, false));
                string dbServer = Utilities.GetConfigString("db_server", "", false);
                string dbCatalog = Utilities.GetConfigString("db_catalog", "", false);
                string dbUsername = Utilities.GetConfigString("db_username", "", false);
                string dbPassword = Utilities.GetConfigString("db_password", "", false);

                _db.ServerAddress = Utilities.TranslateText(dbServer, true, false);
                _db.Catalog = Utilities.TranslateText(dbCatalog, true, false);
                _db.Username = Utilities.TranslateText(dbUsername, false, false);
                _db.Password = Utilities.TranslateText(dbPassword, false, false);
                _initialized = true;
            }
        }

		public override string
		ErrorMessage()
		{
			// Always empty; errors reach the caller only as exceptions from Execute.
			return (String.Empty);
		}

        /// <summary>
        /// Execute uses _db without checking, and _db is created only when this is true.
        /// </summary>
        public bool 
        IsInitialized()
        {
            return (_initialized);
        }

        //////////////////////////////
        //
        public override void
        ReleaseResources()
        {
        }

        //////////////////////////////
        //
        public override void
        SetObjectValue(int nArgs, SilSymbol pRes, SilSymbol pSym)
        {
        }

        //////////////////////////////
        //
        public override bool
        Execute(BuiltInFunctionType funcType, int nArgs, SilSymbol pRes, SilSymbol pSym)
        {
            // Stays true unless the query path fails; function types with no case leave pRes alone
            // and return true.
            bool success = true;
            SilBuiltInXmlDocumentObject xmldoc = null;

            switch (funcType)
            {
                case BuiltInFunctionType.databaseQuery:
                    string query = this._getStringArgument(nArgs--);
                    // Connect is called on every query, and an unopened connection throws.
                    _db.Connect();
                    if (!_db.Open)
                    {
                        throw new ApplicationException(
                            String.Format("Database Error: failed to establish connection with [{0}]", _db.ServerAddress)
                            );
                    }

                    DataTable results = _db.ExecuteQuery(query);
                    // A null result throws only when the client reports an error; otherwise the
                    // result is false.
                    if (results == null)
                    {
                        success = false;
                        //if the db is in error get the error values
                        if (_db.IsError)
                        {
                            throw new ApplicationException(
                                String.Format("Database Error # {0}: {1}", _db.LastErrorCode, _db.LastError)
                                );
                        }
                    }
                    else
                    {
                        xmldoc = new SilBuiltInXmlDocumentObject(_runtime.SymbolCount, _runtime);
                        // The rows are formatted as XML and loaded into a new document object; a
                        // failed load also makes the result false.
                        String xmlString = _db.FormatResultXml(results, true);
                        success = xmldoc.LoadXml(xmlString);
                    }

                    //now, if it worked, set the results in the symbol, if it failed, set to false
                    if (success)
                    {
                        if (pRes.ValueObject == null)
                        {
                            // On success the result holds the document's XML.
                            pRes.ValueObject = new MemoryObjectMorph(xmldoc.XML);
                        }
                        else
                        {
                            pRes.ValueObject.Value(xmldoc.XML);
                        }
                    }
                    else
                    {
                        if (pRes.ValueObject == null)
                        {
                            pRes.ValueObject = new MemoryObjectMorph(false);
                        }
                        else
                        {
                            pRes.ValueObject.Value(false);
                        }
                    }
                    break;

                case BuiltInFunctionType.databaseNonQuery:
                    string nonquery = this._getStringArgument(nArgs--);
                    _db.Connect();
                    if (!_db.Open)
                    {
                        throw new ApplicationException(
                            String.Format("Database Error: failed to establish connection with [{0}]", _db.ServerAddress)
                            );
                    }
                    DatabaseReturnValue val = _db.ExecuteNonQuery(nonquery);
                    // A failed statement throws; nothing is returned for it.
                    if (val.IsError)
                    {
                        throw new ApplicationException(
                            String.Format("Database Error # {0}: {1}", val.ErrorCode, val.ErrorMessage)
                            );
                    }
                    // success is never changed on this path, so a completed statement always gives
                    // true.
                    if (pRes.ValueObject == null)
                    {
                        pRes.ValueObject = new MemoryObjectMorph(success);
                    }
                    else
                    {
                        pRes.ValueObject.Value(success);
                    }
                    break;
            }
            return (success);
        }

    }
}
