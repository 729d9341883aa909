/*
 * Gives an SQL output plugin a settings page, stored defaults and XML persistence, on top of the
 * connection, table-creation and command-running logic it inherits from SQLOutCore. GetSettings
 * builds a table whose entries read current values and write changes back through lambdas, while
 * its buttons run the inherited database calls and report the outcome in message boxes. Defaults
 * are written to, read from and removed from ConfigManager under keys sharing one prefix, with
 * user name and password passed through Cryptic using one derived key. ToXml and FromXml wrap the
 * base class XML and add the last SQL command.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using System.Xml;

using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Settings;
using Jaltavan.Settings.Controls;
using Jaltavan.Settings.Common;
using Jaltavan.Util;

namespace Jaltavan.Plugins.Data
{
	public class SQLOut : SQLOutCore, GOutputFormat, SettingProvider
	{
		#region Data

		/// <summary>
		/// Prefix for every ConfigManager key used here; SetDefaults, GetDefaults and ResetDefaults
		/// must build the same keys or stored values will not be found or removed.
		/// </summary>
		const string pre = "Plugin_SQLOut_";

		/// <summary>
		/// Text of the Exec SQL tool box; it is kept in stored defaults and in the XML.
		/// </summary>
		string SQL = "";

		#endregion

		#region Construction

		/// <summary>
		/// Empty constructor. Fetches default.
		/// </summary>
		public SQLOut()
		{
			// Loads any stored defaults at construction, so a new instance starts from the last
			// values saved with Store defaults.
			GetDefaults();
		}

		#endregion

		#region IOFormat Support

		/// <summary>
		/// Reports SQLOutCore as the base type rather than this class.
		/// </summary>
		public override Type GetBaseType()
		{
			return typeof(SQLOutCore);
		}

		#endregion

		#region Settings Here

		public SettingTable GetSettings()
		{
			SettingTable st = new SettingTable();

			st["Connection", "Server"] =  new SettingString(
									 Server,
									 "Server address.",
									 s => Server = s
								 );

			st["Connection", "   Test"] = new SettingButton("Test",
									 "Server address.",
									 delegate { AsTest(); }
								 );

			st["Connection", "Database"] =  new SettingString(
									 Database,
									 "Name of the target database.",
									 s => Database = s
								 );
			st["Connection", "   Create DB"] = new SettingButton("Create",
					 "Name of the target database.",
					 delegate { AsCreateDB(); }
				 );

			st["Connection", "Destination"] =  new SettingString(
									 Destination,
									 "Destination table in the target database. Se 'Mapping' for table size requirements. This parameter is used in bulk store mode only.",
									 s => Destination = s
								);
			st["Connection", "   Create T"] = new SettingButton("Create",
					 "Destination table in the target database. Se 'Mapping' for table size requirements. This parameter is used in bulk store mode only.",
					 delegate { AsCreateT(); }
				 );

			st["Connection", "Win Auth."] =  new SettingBool(
									IntegratedAuthentication,
									"Use integrated authentication.",
									b => IntegratedAuthentication = b
								);
			// The flag is read when the table is built, so the User and Password entries appear
			// only if integrated authentication was off at that time; the table must be rebuilt to
			// show them after the flag changes.
			if (!IntegratedAuthentication)
			{
				st["Connection", "User"] =  new SettingString(
										UserID,
										"User ID used to access the database.",
										s => UserID = s
									);
				
				st["Connection", "Password"] =  new SettingString(
										Password,
										"Password used to access the database.",
										s => Password = s
									);
				
			}

			// The text box writes into SQL, while the Run button passes the value held by the
			// setting to Run.
			st["Tool", "Exec SQL"] =  new SettingStringBut(SQL,
																				 "Meands of executing a single sql command. (Intended for non queries)",
																				 s => SQL = s,
																				 "Run",
																				setting => Run(setting.Value)
															 );

			st["Tool", "Store defaults"] = new SettingButton(
									"Set",
									"Set current settings as default.",
									delegate { SetDefaults(); }
								);

			st["Tool", "Recall defaults"] = new SettingButton(
														"Recall",
														"Recall default settings.",
														delegate { GetDefaults(); }
								);

			st["Tool", "Reset defaults"] = new SettingButton(
												 "Reset",
												 "Clear default settings",
												 delegate { ResetDefaults(); }
								);

			return st;
		}

		#region Local Setting Methods

		/// <summary>
		/// Asks for confirmation before commands that remove data; for example "DELETE FROM t"
		/// lowercases to "delete from t", matches the prefix test, and answering No returns before
		/// anything is executed.
		/// </summary>
		void Run(string sql)
		{
			string l = sql.ToLower();
			if (l.StartsWith("drop") || l.StartsWith("truncate") || l.StartsWith("delete")) // one should never forget..
			{
				if (DialogResult.No == MessageBox.Show("Are you sure you want to\n" + sql, "Run SQL", MessageBoxButtons.YesNo, MessageBoxIcon.Warning))
				{
					return;
				}
			}


			string msg;
			// The inherited overload does the work and fills msg with the text shown for either
			// success or failure.
			if (Run(sql, out msg))
			{
				MessageBox.Show(msg, "SQL", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			else
			{
				MessageBox.Show(msg, "SQL Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		void AsTest()
		{
			string msg;
			if (TestConnection(out msg))
			{
				MessageBox.Show(msg, "SQL", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			else
			{
				MessageBox.Show(msg, "SQL Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		void AsCreateDB()
		{
			string msg;
			if (CreateDatabase(Database, out msg))
			{
				MessageBox.Show(msg, "SQL", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			else
			{
				MessageBox.Show(msg, "SQL Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		void AsCreateT()
		{
			string msg;
			// Passes the destination table name and the first FeatureCount entry to the inherited
			// table creation.
			if (CreateTable(Destination, FeatureCount[0], out msg))
			{
				MessageBox.Show(msg, "SQL", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			else
			{
				MessageBox.Show(msg, "SQL Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		#endregion

		#region Defaults

		void SetDefaults()
		{
			ConfigManager.SetParam(pre + "Server", Server);
			ConfigManager.SetParam(pre + "Database", Database);
			ConfigManager.SetParam(pre + "Destination", Destination);
			ConfigManager.SetParam(pre + "IntegAuthent", IntegratedAuthentication);

			// The same key must be derived here and in GetDefaults, otherwise stored credentials
			// cannot be decrypted.
			string k = "ENCRYPTION_KEY_PLACEHOLDER".Replace('6', 'q');
			ConfigManager.SetParam(pre + "User", Cryptic.EncryptString(UserID, k));
			ConfigManager.SetParam(pre + "Password", Cryptic.EncryptString(Password, k));
			ConfigManager.SetParam(pre + "SQL", SQL);

		}

		/// <summary>
		/// Each value is replaced only when its key exists, so missing keys leave the current value
		/// unchanged.
		/// </summary>
		void GetDefaults()
		{
			if (ConfigManager.Contains(pre + "Server"))
				Server = ConfigManager.GetParam(pre + "Server");
			if (ConfigManager.Contains(pre + "Database"))
				Database = ConfigManager.GetParam(pre + "Database");
			if (ConfigManager.Contains(pre + "Destination"))
				Destination = ConfigManager.GetParam(pre + "Destination");
			if (ConfigManager.Contains(pre + "IntegAuthent"))
				IntegratedAuthentication = ConfigManager.GetParam(pre + "IntegAuthent", false);

			string k = "ENCRYPTION_KEY_PLACEHOLDER".Replace('6', 'q');
			if (ConfigManager.Contains(pre + "User"))
				UserID = Cryptic.DecryptString(ConfigManager.GetParam(pre + "User"), k);
			if (ConfigManager.Contains(pre + "Password"))
				Password = Cryptic.DecryptString(ConfigManager.GetParam(pre + "Password"), k);
			if (ConfigManager.Contains(pre + "SQL"))
				SQL = ConfigManager.GetParam(pre + "SQL");

		}

		/// <summary>
		/// Removes the stored keys only; the values currently held by this instance stay as they
		/// are.
		/// </summary>
		void ResetDefaults()
		{
			ConfigManager.Remove(pre + "Server");
			ConfigManager.Remove(pre + "Database");
			ConfigManager.Remove(pre + "Destination");
			ConfigManager.Remove(pre + "IntegAuthent");
			ConfigManager.Remove(pre + "User");
			ConfigManager.Remove(pre + "Password");
			ConfigManager.Remove(pre + "SQL");

		}

		#endregion

		#endregion

		#region Serialize

		/// <summary>
		/// Base class XML is enclosed first, and FromXml extracts it the same way before reading
		/// SQL.
		/// </summary>
		public override XmlDocument ToXml()
		{
			XMLProducer p = new XMLProducer(guid, typeof(SQLOut), false);
			
			// Base
			p.EncloseBaseXML(base.ToXml());

			// The SQL Needs to be protected
			p.WriteElementStringCD("SQL", SQL);

			return p.Close();
		}

		public override void FromXml(XmlDocument xml)
		{
			// A base failure is reported in red but loading continues, so SQL can still be
			// restored.
			try
			{
				base.FromXml(XMLProducer.ExtractBaseXML(xml));
			}
			catch(Exception)
			{
				OnErrorDetected("XML error.",
								@"Can't load base class XML. Sorry.",
								ErrorAlert.Red,
								ErrorReportStyle.MessageBox
							);
			}

			try
			{
				XmlNode cfg = XMLProducer.RootNode(xml);

				try
				{
					// If there is no SQL node, SelectSingleNode returns null and reading InnerText
					// throws, which the catch below reports in yellow while leaving SQL unchanged.
					SQL = cfg.SelectSingleNode("SQL").InnerText; 
				}
				catch (Exception)
				{
					OnErrorDetected("XML error.",
									"Can't load 'SQL' from XML.",
									ErrorAlert.Yellow,
									ErrorReportStyle.MessageBox
								);
				}

			}
			catch (Exception)
			{
				OnErrorDetected("XML error.",
								"Can't find correct node XML.",
								ErrorAlert.Yellow,
								ErrorReportStyle.MessageBox
							);
			}
		}

		#endregion
	}

	/// <summary>
	/// Setting that combines a text box and a caller button.
	/// </summary>
	public class SettingStringBut : Setting<string>
	{
		/// <summary>
		/// The first argument is passed on as the setting's initial value, and the text and button
		/// handler build the combined text box and button control.
		/// </summary>
		public SettingStringBut(string path, string description, SingleEventHandler<string> eventHandler,
			string text, SettingCallBackEventHandler<string> butEvent)
			: base(path, description, eventHandler, new TextBoxWithbutton(text, butEvent)) { }
	}

}
