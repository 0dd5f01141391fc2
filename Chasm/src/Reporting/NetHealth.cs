/*
 * Gathers game statistics and crash details and posts them as JSON to a reporting web service.
 * GeneratePayLoad fills a PayLoad with typed column values, read partly by reflection, and sends
 * it on a new thread. ReportError builds a ChasmException, which can carry the save data and a
 * screenshot as base64, and passes it to SendInformation. TakeScreenShot uploads a PNG and copies
 * its address to the clipboard. Each sender gets its host from ServiceUrl and wraps the serialized
 * object with Wrap.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using welsalor.common;
using Chasm.Gameplay;


namespace Chasm.Reporting
{
    /// <summary>
    /// One benchmark report: each statistic becomes a column/value pair in the list for its type. A
    /// missing int column means the value was zero.
    /// </summary>
    public class PayLoad
    {
        public Guid UniqueId;
        public string PCName;
        public double GameTime;

        public List<StringData> StringData = new List<StringData>();

        public List<IntData> IntData = new List<IntData>();

        public List<FloatData> FloatData = new List<FloatData>();

        /// <summary>
        /// Nulls and integer zeros are dropped, while floats and strings are kept even when they
        /// are 0 or empty. Byte and uint values go through Convert.ToInt32, which throws
        /// OverflowException for a uint above int.MaxValue. Any other type, such as bool or double,
        /// throws.
        /// </summary>
        public void AddValue(string column, object data)
        {
            if (data == null)
            {
                return;
            }

            if (data is byte || data is uint)
            {
                var bVal = Convert.ToInt32(data);

                if (bVal == 0)
                {
                    return;
                }

                IntData.Add(new IntData(column, bVal));
                return;
            }

            if (data is int)
            {
                var iVal = (int) data;

                if (iVal == 0)
                {
                    return;
                }

                IntData.Add(new IntData(column, iVal));
                return;
            }

            if (data is string)
            {
                StringData.Add(new StringData(column, (string) data));
                return;
            }

            if (data is float)
            {
                FloatData.Add(new FloatData(column, (float) data));
                return;
            }

            throw new Exception("Data type unknown");
        }
    }

    /// <summary>
    /// A single named column value. IntData and FloatData below differ only in the type of the
    /// value.
    /// </summary>
    public class StringData
    {
        public string Column;
        public string Value;

        public StringData(string c, string v)
        {
            Column = c;
            Value = v;
        }

    }

    public class IntData
    {
        public string Column;
        public int Value;

        public IntData(string c, int v)
        {
            Column = c;
            Value = v;
        }
    }

    public class FloatData
    {
        public string Column;
        public float Value;

        public FloatData(string c, float v)
        {
            Column = c;
            Value = v;
        }

    }

    public class NetSystem
    {
        /// <summary>
        /// The first unforced ReportError call sets this, so later unforced calls in the same
        /// process are ignored.
        /// </summary>
        static private bool reported =false;

        static public string ServiceUrl
        {
            get
            {
                // The config's ServiceURL, when set, points reports at another host (e.g. this
                // machine). With a debugger attached it is used even when empty; callers must
                // check for that.
                string configured = ConfigReader.ReadString("ServiceURL");
                if (Debugger.IsAttached || !string.IsNullOrEmpty(configured))
                {
                    return configured;
                }
                return "http://bugs.gamestudio.example";
            }
        }

        static public void GeneratePayLoad(Chasm.Gameplay.WorldSaveState state)
        {
            string username = ConfigReader.ReadString("username");

            if (string.IsNullOrWhiteSpace(username))
            {
                username = "Anonymous";
            }


            PayLoad bm = new PayLoad();
            bm.UniqueId = state.UniqueId;
            bm.GameTime =state.PlayerSaveData.TimePlayed.TotalSeconds;
            bm.PCName = username;

            /* fill up the results */

            Type statsType = state.PlayerSaveData.Stats.GetType();

            // Every instance field of the stats object must be a type that AddValue accepts. This
            // loop does not catch AddValue's exception, so one bad field aborts the method before
            // anything is sent.
            foreach (FieldInfo fieldInfo in statsType.GetFields())
            {
                if (!fieldInfo.IsStatic)
                {
                    bm.AddValue("player_stat_" + fieldInfo.Name, fieldInfo.GetValue(state.PlayerSaveData.Stats));
                }
            }

            Type playerType = GlobalShare.LocalPlayer.GetType();

            // This loop reuses the stats field names to find properties with the same names on the
            // local player. A stats field Foo that the player also exposes as property Foo yields
            // a player_Foo column. Failures in the lookup or in reading the value are swallowed
            // per field.
            foreach (FieldInfo fieldInfo in statsType.GetFields())
            {
                if (!fieldInfo.IsStatic)
                {
                    try
                    {
                        var pp = playerType.GetProperty(fieldInfo.Name);

                        if (pp != null)
                        {
                            bm.AddValue("player_" + fieldInfo.Name, pp.GetValue(GlobalShare.LocalPlayer, null));
                        }
                    }
                    catch
                    {
                    }
                }
            }

            bm.AddValue("player_DEF", GlobalShare.LocalPlayer.DEF);
            bm.AddValue("player_HPCurrent", state.PlayerSaveData.HPCurrent);
            bm.AddValue("player_ATT_Left", GlobalShare.LocalPlayer.ATT_Left);
            bm.AddValue("player_ATT_Right", GlobalShare.LocalPlayer.ATT_Right);

            bm.AddValue("world_LastArea", state.LastKnownArea);
            bm.AddValue("world_LastSubArea", state.LastKnownSubArea);
            bm.AddValue("game_BuildNumber", "1.031");

            // Adds one kill-count column per key in EnemiesKilled, named from that key's Name with
            // the Enemy_ prefix and _KLD suffix.
            foreach (var type in state.EnemiesKilled.Keys)
            {
                bm.AddValue(string.Format("Enemy_{0}_KLD", type.Name),state.EnemiesKilled[type].Current);
            }
            
			
			// Sending on a separate thread keeps the caller from waiting on the HTTP round trip.
			// bm is not touched again here after the thread starts.
			new Thread(new ThreadStart( ()=> { SendPayload(bm); })).Start();
        }
        
		/// <summary>
		/// Uploads the current render target as a PNG under a random GUID file name, then puts the
		/// address of the screenshot on the clipboard. Any failure ends the method without an
		/// error, including an empty service address.
		/// </summary>
		static public void TakeScreenShot()
		{
			if (GlobalShare.ScalingRenderTarget == null) { return; }
			 try
            {
                /* get url  */

                string siteUrl = ServiceUrl;

                if (string.IsNullOrEmpty(siteUrl))
                {
                    Console.WriteLine("SendSave: Error - URL Empty");
                    return;
                }

                string input = System.Guid.NewGuid().ToString() + ".png";
				
                // The file name travels in the query string, and the raw PNG bytes form the POST
                // body.
                HttpWebRequest request = (HttpWebRequest) HttpWebRequest.Create(siteUrl + "/UploadFileHandler.ashx?InputFile=" + input);
                request.Method = "POST";

                request.Accept = "text/xml";

				
				
				int w =GlobalShare.NativeResolution.X;
				int h =GlobalShare.NativeResolution.Y;
				
				using (var stream = new MemoryStream())
				{
			        GlobalShare.ScalingRenderTarget.SaveAsPng(stream, w,h);

					// SaveAsPng leaves the position at the end of the stream. Without rewinding,
					// the first Read would return 0 and an empty body would be sent.
					stream.Position=0;

					using (var requestStream = request.GetRequestStream())
                    {
                        const int bufferSize = 1024;
                        byte[] buffer = new byte[bufferSize];
                        int bytesRead = 0;

                        // Copies in 1024-byte chunks until Read returns 0 at the end of the
                        // stream.
                        while ((bytesRead = stream.Read(buffer, 0, bufferSize)) > 0)
                        {
                            requestStream.Write(buffer, 0, bytesRead);
                        }
                    }

                    using (var response = request.GetResponse())
                    using (var reader = new StreamReader(response.GetResponseStream()))

                    {
                        string col = reader.ReadToEnd();
										
						// Clipboard access requires an STA thread where the platform has one, so a
						// dedicated one is started and joined rather than using the calling thread.
						Thread t = new Thread((object x) => {
							try
							{
								// The address is rebuilt from ServiceUrl, using the same GUID file
								// name that was sent in the upload.
								Clipboard.SetText(ServiceUrl + "/ScreenShots/" + input);						
								GlobalShare.World.MessageDisplay.AddStatusMessage("Copied URL to Clipboard.");
							}
							catch {								
							}
						});
						
						// TrySetApartmentState returns false instead of throwing where STA is
						// unsupported, and the thread still runs. Join makes this method wait
						// until the clipboard attempt finishes.
						t.TrySetApartmentState(ApartmentState.STA);
						t.Start();
						t.Join();
						
						Console.WriteLine(col);
                    }

				
				}
            }
            catch { }
		}

        /// <summary>
        /// Builds a crash report for e and sends it when GlobalShare.SendErrors is set or force is
        /// true. Without force, only the first call per process does anything, and that call marks
        /// the flag even when sending is off. With force, the flag is bypassed and left unchanged.
        /// </summary>
        static public void ReportError(Exception e, bool force = false)
        {
            if (!force)
            {
                if (reported)
                {
                    return;
                }
                reported = true;
            }
			
			
	    OperatingSystem osInfo = Environment.OSVersion;
            var os = osInfo.Platform;
				var stack =e.StackTrace;
				
	var comments ="none";
	
            string email = ConfigReader.ReadString("username");
            if (string.IsNullOrWhiteSpace(email))
            {
                email = "Anonymous";
            }


            // Stays null when no world or room is loaded. The save and screenshot attachments
            // below depend on the same condition.
            string rid =null;
            if (GlobalShare.World != null && GlobalShare.World.CurrentRoom != null)
            {
                rid = GlobalShare.World.CurrentRoom.Id.ToString();
            }

            ChasmException ex = new ChasmException
            {
                Message =e.Message,
                OS =os,
                Stacktrace =stack,
                Comments =comments,
                Email =email,
                Build = "1.031",
                RoomId = rid
            };
			
			
			 if (GlobalShare.World != null && GlobalShare.World.CurrentRoom != null)
			 {
				// The save and the screenshot each have their own try. A failure in one still
				// leaves the other attached, and neither failure stops the report.
				try 
				{
					using (var stream = new MemoryStream())
					{
				        using (var binaryWriter = new BinaryWriter(stream))
						{
						GlobalShare.WorldSaveState.SetData();
				        GlobalShare.WorldSaveState.Save(binaryWriter);
						stream.Position=0;
				        ex.Savedata=Convert.ToBase64String(stream.ToArray());
						}
						}
				}
				catch {}
				
				try
				{
					if (GlobalShare.ScalingRenderTarget != null)
					{
						int w =GlobalShare.NativeResolution.X;
						int h =GlobalShare.NativeResolution.Y;


						 using (var stream = new MemoryStream())
						{

							GlobalShare.ScalingRenderTarget.SaveAsPng(stream, w,h);

							stream.Position=0;
							ex.ScreenShot=Convert.ToBase64String(stream.ToArray());
							

							}
					}
									
				}
						 catch  
						 {
						 }
			 }
			
			
            // With SendErrors off and force false, the report is built and then dropped.
            if (GlobalShare.SendErrors || force)
            {
                SendInformation(ex);
            }
        }
        /// <summary>
        /// Builds a one-key JSON object; the doubled braces in the format strings emit literal
        /// braces. By default the value is inserted as is, so it must already be JSON: a name of
        /// value and a value of {"a":1} give {"value":{"a":1}}. With wrapValue, the value is placed
        /// between quotes unchanged.
        /// </summary>
        static private string Wrap(string name, string value, bool wrapValue=false)
        {

            if (wrapValue)
            {
                return string.Format("{{\"{0}\":\"{1}\"}}", name, value);
            }

            return string.Format("{{\"{0}\":{1}}}", name, value);

        }

        /// <summary>
        /// Posts a room note as JSON. When no username is configured, the note's Email becomes the
        /// machine name and the user name joined by a colon. Returns without sending when
        /// ServiceUrl is empty.
        /// </summary>
        static public void SendRoomNote(RoomNote note)
        {
            try
            {

                note.Email= ConfigReader.ReadString("username");
                if (string.IsNullOrWhiteSpace(note.Email))
                {
                    note.Email =
                        string.Format("{0}:{1}",
                                      Environment. MachineName, Environment.UserName);
                }


                string siteUrl = ServiceUrl;

                if (string.IsNullOrEmpty( siteUrl))
                {
                    return;
                }


                string url = string.Format("{0}/Bugs/SendRoomNote", siteUrl);

                Console.WriteLine("Sending Info to server");

                var request = (HttpWebRequest) WebRequest.Create(url);

                request.Method = "POST";
                request.ContentType = "application/json";
                string data =
                        Wrap("value", SmallSerializer.SerializeObject(note));

                byte[] nb = Encoding.UTF8.GetBytes(data);
                request.GetRequestStream().Write(nb, 0, nb.Length);
                request.GetRequestStream().Close();
                var response = (HttpWebResponse) request.GetResponse();

                Console.WriteLine("HTTP/{0} {1} {2}", response.ProtocolVersion,
                                  (int) response.StatusCode, response.StatusDescription);
                // ContentLength is -1 when the server gives no length, so such a body is not
                // printed.
                if (response.ContentLength > 0)
                {
                    Console.WriteLine(new StreamReader(response.GetResponseStream()).ReadToEnd());
                }
                response.Close();

            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());

                // WriteAllText replaces the file, so netLog.txt holds only the latest failure from
                // any of the senders.
                File.WriteAllText(Utility.GetDirectory() + "/netLog.txt", e.ToString());

            }
        }

  
        /// <summary>
        /// Posts the exception report. Any response body is parsed as an integer into bugCount,
        /// which stays 0 when the body is absent or is not a number.
        /// </summary>
        static public void SendInformation(ChasmException ex)
        {
            int bugCount = 0;
            try
            {
                string siteUrl = ServiceUrl;


                if (string.IsNullOrEmpty(siteUrl))
                {
                    return;
                }
                
				
				string url = string.Format("{0}/Bugs/SendException", siteUrl);

                Console.WriteLine("Sending Info to server");

                var request = (HttpWebRequest) HttpWebRequest.Create(url);

                request.Method = "POST";
                request.ContentType = "application/json";
                string data =
                        Wrap("value", SmallSerializer.SerializeObject(ex));

                byte[] nb = Encoding.UTF8.GetBytes(data);
                request.GetRequestStream().Write(nb, 0, nb.Length);

                var response = (HttpWebResponse) request.GetResponse();

                Console.WriteLine("HTTP/{0} {1} {2}", response.ProtocolVersion,
                                  (int) response.StatusCode, response.StatusDescription);
                if (response.ContentLength > 0)
                {
                    var responseText = new StreamReader(response.GetResponseStream()).ReadToEnd();
                    int.TryParse(responseText, out bugCount);
                    Console.WriteLine(responseText);
                }
                response.Close();

            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());

                File.WriteAllText(Utility.GetDirectory() + "/netLog.txt", e.ToString());

            }
        }

        /// <summary>
        /// Runs on the thread that GeneratePayLoad starts. Catching every exception here keeps a
        /// failed send from ending the process as an unhandled thread exception.
        /// </summary>
        public  static void SendPayload(PayLoad ex)
        {
            try
            {
                string siteUrl = ServiceUrl;

                string url2 = string.Format("{0}/Bugs/ChasmBenchmark", siteUrl);

                Console.WriteLine("Sending Info to server");

                var request = (HttpWebRequest) HttpWebRequest.Create(url2);

                request.Method = "POST";
			  // The timeout is in milliseconds, so GetRequestStream and GetResponse each give up
			  // after 5 seconds.
			  request.Timeout = 5000;			
                request.ContentType = "application/json";
                string data = Wrap("value", SmallSerializer.SerializeObject(ex));

                byte[] nb = Encoding.UTF8.GetBytes(data);
                int sendLength = data.Length;
                Console.WriteLine("Sent payload:{0} bytes", sendLength);
                request.GetRequestStream().Write(nb, 0, nb.Length);
                request.GetRequestStream().Close();


                var response = (HttpWebResponse) request.GetResponse();

                Console.WriteLine("HTTP/{0} {1} {2}", response.ProtocolVersion,
                                  (int) response.StatusCode, response.StatusDescription);
                if (response.ContentLength > 0)
                {
                    Console.WriteLine(new StreamReader(response.GetResponseStream()).ReadToEnd());
                }
                response.Close();

            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                File.WriteAllText(Utility.GetDirectory() + "/netLog.txt", e.ToString());

            }
        }
    }
}
