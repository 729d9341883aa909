using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Xml;
namespace Jaltavan.Core
{
	/// <summary>
	/// Summary description for AutoUpdate.
	/// </summary>
	class AutoUpdate
	{
		// INTERNET_CONNECTION_MODEM             1         // connection is through a modem
		// INTERNET_CONNECTION_LAN               2         // connection is through a LAN
		// INTERNET_CONNECTION_PROXY             4         // connection is through a proxy
		// INTERNET_CONNECTION_MODEM_BUSY        8         // cannot dial out as modem is currently in use
		[DllImport("wininet.dll")]
		private static extern bool InternetGetConnectedState(out int Description, int ReservedValue);

		internal static DateTime sysStart;
		
		private Version version = new Version(3,1);

		public  AutoUpdate(Version synapseVersion)
		{
			version = synapseVersion;
	
		}
		
		///<summary>
		/// checks the update server for possible updates of the update engine
		/// returns false if the check could not be performed. If the update returns true
		/// the user must restart Synapse in order for the new Update Engine to bee used
		/// </summary>
		/// <returns></returns>
		internal bool UpdateUpdateEngine()
		{
			WriteLog("   Internet connection check:"+IsConnectedToInternet().ToString());
			if(!IsConnectedToInternet())
				return false;

			try
			{
				WriteLog("    Pinging update server");
				
				string updateServer = ConfigManager.GetParam("Synapse_UpdateServer", "http://update.example");
				HttpWebRequest httpWebRequest =  (HttpWebRequest)WebRequest.Create(updateServer);
				httpWebRequest.Timeout=ConfigManager.GetParam("Synapse_UpdatePingTimeout", 5000);
				httpWebRequest.AllowAutoRedirect = true;
				HttpWebResponse httpWebResponse =  (HttpWebResponse)httpWebRequest.GetResponse();
				httpWebResponse.Close();

				WriteLog("    Good ping");
			}
			catch
			{
				Console.WriteLine("Failed to reach site");
				WriteLog("    Bad ping: exiting"); 
				return false;
			}
			

			bool isEngAvailable=false;
			try
			{
				

				WriteLog("    Begin Local Version Check");
				string updFileName = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)+"\\Jaltavan\\Synapse\\Update\\updateEngine.xml";
				XmlDocument doc = new XmlDocument();
				Version local_version =new Version();
				if(File.Exists(updFileName))
				{
					isEngAvailable = true;
					doc.Load(updFileName);
					FileInfo localInfo = new FileInfo(updFileName);
				}
				else
				{
					string appDataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)+"\\Jaltavan\\Synapse\\Update";
					if(!Directory.Exists(appDataPath))
					{
						Directory.CreateDirectory(appDataPath);
					}
				}
				WriteLog("    End Local Version Check");
				
				WriteLog("    Begin Remote Version Check");
				List<Version> versions = new List<Version> ();
				Dictionary<Version,Version> minReq = new Dictionary<Version,Version> ();
				Dictionary<Version,string>	 updateUrls = new Dictionary<Version,string>();
				/************************************************************************/
				/* Check for current updateEngines in remote location					*/
				/************************************************************************/
				
				ParseRemoteXml(ref updateUrls, ref versions, ref minReq);
				WriteLog("    End Local Version Check");
				
				if(updateUrls.Count <1 || versions.Count <1 || minReq.Count <1)
				{
					return false;
				}

				// Use local values to determine if we should update
				string localUEFname = "";
				
				Version localUEVersion = local_version;
				if (isEngAvailable)				
				{
					 localUEVersion = GetCurrentEngine(doc, out localUEFname);
				}
				string localUEPath = Application.StartupPath+"\\..\\Plugins\\"+localUEFname;
				if(!File.Exists(localUEPath) || localUEFname=="")
				{
					localUEVersion = new Version(0,0);
					isEngAvailable = false;
				}
				else
				{
					FileVersionInfo fvi= FileVersionInfo.GetVersionInfo(localUEPath); 
					local_version = new Version(fvi.FileVersion);
					if(localUEVersion.ToString() != local_version.ToString())
					{
						localUEVersion = new Version(0,0);
						isEngAvailable = false;
					}
				}

				WriteLog("    Begin Version Comparison");
				
				DataTable UES = new DataTable();
				UES.Columns.Add("version",typeof(Int64));
				UES.Columns.Add("minReq",typeof(Int64));
				UES.Columns.Add("url", typeof(string));
				Dictionary<Int64, Version >translatef2i = new Dictionary<long,Version>();

				foreach(Version v in versions)
				{	
					DataRow dr = UES.NewRow();
					dr[0] = V2I(v);
					translatef2i[V2I(v)] = v;
					dr[1] = V2I(minReq[v]);
					dr[2] = updateUrls[v];
					UES.Rows.Add(dr);
				}
				
				DataRow[] drs = UES.Select(
					String.Concat(
								  "version > ",
								  V2I(localUEVersion),
								  " AND minReq <= ",
								  V2I(version)
								  ),
					"version DESC");


				WriteLog("    End Version Comparison");
				if(drs.Length ==0)
				{
					return true;
				}

				String selectedUrl =(string)drs[0][2];
				Int64  highestMatch = (Int64)drs[0][0];
				PerformUpgrade(selectedUrl, localUEFname, translatef2i[highestMatch]);
				return true;
			}
			catch(Exception e)
			{
				Console.WriteLine(e);
				return false;
			}
		}

		
		/// <summary>
		/// Utility function used to write a line to the 
		/// autoupdate recovery log
		/// </summary>
		/// <param name="str">line to be written</param>
		public static void WriteLog(string str)
		{
		}


		///<summary>
		/// Downloads and installs an update
		/// </summary>
		/// <param name="url">the url to the file to update with</param>
		/// <param name="fname">the filename to update</param>
		private void PerformUpgrade(string url, string fname, Version newVersion)
		{
				
				try
				{
					// Download updated update engine
					WebClient c = new WebClient();
					string fpath = Application.StartupPath+"\\..\\Plugins\\";
					
					string[] splt = url.Split(new char[] {'/'});
			
					string newFile = splt[splt.Length-1];

					string exte = ".download";

					c.DownloadFile(url, fpath+newFile+exte);

					// Write new config
					XmlDocument config = new XmlDocument();
					XmlTextWriter txtwriter = new XmlTextWriter(new MemoryStream(), Encoding.Default);
					txtwriter.WriteStartDocument();
					txtwriter.WriteStartElement("UpdateEngine");
					txtwriter.WriteAttributeString("version",newVersion.ToString());
					txtwriter.WriteAttributeString("filename",newFile);
					txtwriter.WriteEndElement();
					txtwriter.WriteEndDocument();
					txtwriter.Flush();
					txtwriter.BaseStream.Position =0;
					config.Load(txtwriter.BaseStream);

					String saveFile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)+"\\Jaltavan\\Synapse\\Update\\updateEngine.xml";

					config.Save(saveFile);
				
					// Remove old update engine
					if(File.Exists(fpath+fname))
					{
						File.Delete(fpath+fname);
					}
				    
					// update
					File.Move(fpath+newFile+exte, fpath+newFile);

				}
				catch
				{
					
				}
				
				
		
			
						
		}
		
		/// <summary>
		/// Gets the implementaion of IControl object of the latest fetched update engine
		/// null if nothing updated... 
		/// </summary>
		/// <returns>UpdateEngine object or null</returns>
		internal UpdateEngine GetUpdateEngine()
		{
			try
			{
				string fname = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Jaltavan\\Synapse\\Update\\updateEngine.xml";
				XmlDocument localDoc = new XmlDocument();
				if(File.Exists(fname))
				{
					localDoc.Load(fname);
					XmlNode localNode = localDoc.SelectSingleNode("//UpdateEngine");
					string localName = localNode.Attributes["filename"].Value;
					
					string fpath = Application.StartupPath+"\\..\\Plugins\\";
					
					Assembly a = Assembly.LoadFrom(fpath+ localName);
					Type[] availableTypes = a.GetTypes();
					
					foreach(Type t in a.GetTypes())
					{
						// Check interface
						if( t.GetInterface("UpdateEngine") !=null)
						{
							// hack
							TypeHolder.LoadedTypes.Add(t);
							return (UpdateEngine) a.CreateInstance(t.FullName);
						}
					}
				}

				return null;
			}
			catch
			{
				return null;
			}
		}
	
		///<summary>
		/// for version to int, ie x.x.x.x to Int convertion: 16 bits a part, a missing part as 0,
		/// so the ints keep the versions' order
		/// </summary>
		/// <param name="x">Version to convert to int</param>
		/// <returns></returns>
		private long V2I(Version x)
		{
			return ((long)x.Major << 48) + ((long)x.Minor << 32) + ((long)Math.Max(x.Build, 0) << 16) + Math.Max(x.Revision, 0);
		}
		
		
		///<summary>
		/// Determine current engine value
		/// </summary>
		/// <param name="local">xmldocument containing location from which the value should be fetched</param>
		/// <returns>Version of the object, version 0.0 if nothing found</returns>
		private Version GetCurrentEngine(XmlDocument local, out String fname)
		{				
			try
			{
				XmlNode localNode = local.SelectSingleNode("//UpdateEngine");
				fname = localNode.Attributes["filename"].Value;
				return new Version(localNode.Attributes["version"].Value);
			}
			catch
			{
				fname ="";
				return new Version(0,0);
			}
		}

		private void ParseRemoteXml( ref Dictionary <Version,string > urllist, ref List <Version> engineVersions,  ref Dictionary <Version, Version> minRequired)
		{
				// read remote location into our document
				XmlDocument doc = new XmlDocument();
				string address = ConfigManager.GetParam("Synapse_UpdateEngineDefs","http://update.example/updateEngine.xml");
				XmlReaderSettings readerSettings = new XmlReaderSettings();
				readerSettings.DtdProcessing = DtdProcessing.Ignore;
				using (XmlReader reader = XmlReader.Create(address, readerSettings))
				{
					doc.Load(reader);
				}

				// Check all nodes, pickup one of the type name=synapse ... they shall
				// all have the same UE and UE to UEF dependency
				XmlNode parent = doc.SelectSingleNode("//UpdateEngine");


				foreach(XmlNode xn in parent.ChildNodes)
				{
					// Check for presence of URL node.
					if(xn.Attributes.GetNamedItem("name") !=null && xn.Attributes["name"].Value=="Synapse" )
					{
						foreach(XmlNode data in xn.ChildNodes)
						{
							if(data.Name=="Version")
							{
								
								Version engVersion = null;
								Version prodVersion = null;
								if(data.Attributes.GetNamedItem("engine") !=null)
								{
									engVersion = new System.Version(data.Attributes["engine"].Value);
									engineVersions.Add(engVersion);
								}
									
								if(data.Attributes.GetNamedItem("requiredProduct") !=null
									&& engVersion !=null)
								{
									prodVersion = new System.Version(data.Attributes["requiredProduct"].Value);
									minRequired[engVersion] = prodVersion; 
								}

								if(data.FirstChild.Name=="URL" && engVersion !=null		)
								{
									string valurl = data.FirstChild.InnerText;
									urllist[engVersion] = valurl;
								}


							}
						}
					}

				}
		}

		public static bool IsConnectedToInternet() 
		{      
			int Desc;      
			try
			{
				return InternetGetConnectedState(out Desc,0); 
			}
			catch (DllNotFoundException)
			{
				// No wininet (Mono on Linux): the ping of the update server decides.
				return true;
			}
		} 
	}
}
