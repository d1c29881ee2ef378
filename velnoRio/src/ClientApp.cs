/*
 * A Windows Forms test client that builds binary request packets from the form's fields, sends
 * them over TCP or UDP to the chosen host and port, and lists the parsed replies with the newest
 * first. Send Request copies the fields into the underscore fields and lays a 16-byte header over
 * the hex payload. It can also encrypt everything after byte 10 with the gateway's current key
 * before calling SendMessage. Reply codes 250, 251 and 252 start chunked download loops that reuse
 * those stored fields. Other buttons start a local TCPServer or run scheduled tasks on worker
 * threads that use en-US culture.
 */
using Belvador;
using EllaTix;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace velnoRio
{
	public class ClientApp : Form
	{
		private TextBox host;
		private Label label1;
		private Label label2;
		private TextBox port;
		private Button button3;
		private ListBox response;
		private Label label4;
		private Button button6;
		private Label label3;
		private ComboBox cbCommandType;
		private Label label5;
		private TextBox txtAPNID;
		private ComboBox cbComVersion;
		private Label label6;
		private Label label7;
		private TextBox txtPower;
		private Label label8;
		private TextBox txtMessageCount;
		private Label label9;
		private CheckBox chkMore;
		private TextBox txtPayload;
		private Label lblPayload;
		private ComboBox cbProtocol;
		private Label label10;
		private Label label11;
		private TextBox txtSequence;
		private CheckBox chkEncryption;
		private Label label12;
		/// <summary>
		/// Started on a background thread by button6_Click and stopped when the form closes.
		/// </summary>
		private TCPServer server = new TCPServer();
		/// <summary>
		/// These six values are taken from the form on each Send Request and reused unchanged by
		/// OTA, OTASensor and SensorInterpretor.
		/// </summary>
		private long _APNID = (long)0;
		private bool _More = false;
		private int _RequestType = 0;
		private int _MessageCount = 0;
		private bool _IsTCP = true;
		private int _Sequence = 0;
		private Button ReportEmail;
		private Button Maintenance;
		private Button button1;
		private Button button2;
		private Button btnEmailRetries;
		private Button btn_OMF_PI_Test;
		private IContainer components = null;

		public ClientApp()
		{
			this.InitializeComponent();
			// These selections must follow InitializeComponent, which creates and fills the combo
			// boxes. The defaults are TCP, version "2" and the first command type.
			this.cbProtocol.SelectedIndex = 0;
			this.cbComVersion.SelectedIndex = 1;
			this.cbCommandType.SelectedIndex = 0;
		}

		private void button3_Click(object sender, EventArgs e)
		{
			this._APNID = this.txtAPNID.Text.ToLong();
			this._More = this.chkMore.Checked;
			// The command items are "number-name" strings, so the number before the first '-' is
			// the request type. For example, "250-Gateway Bootloader" gives 250.
			this._RequestType = this.cbCommandType.SelectedItem.ToString().Split(new char[]
			{
				'-'
			})[0].ToInt();
			this._MessageCount = this.txtMessageCount.Text.ToInt();
			this._IsTCP = (this.cbProtocol.SelectedIndex == 0);
			this._Sequence = this.txtSequence.Text.ToInt();
			// This send uses the typed sequence, and the box is advanced for the next send. For
			// example, 0 is sent and the box then shows 1.
			this.txtSequence.Text = (this._Sequence + 1).ToString();
			byte[] array = this.CreateRequest();
			// The header is written after CreateRequest because CreateRequest leaves bytes 0..15
			// free. Encryption must come after this step, since it keeps bytes 0..9 as the header
			// and writes its random IV tail into bytes 4..7.
			this.FillRequestHeader(array, this._APNID, this._More, this._RequestType, this._MessageCount, this._Sequence);
			if (this.chkEncryption.Checked)
			{
				Gateway sensorGateway = Gateway.Load(this._APNID, null);
				array = velnoRio.ClientApp.EncryptPacket(sensorGateway, array);
			}
			byte[] array2 = this.SendMessage(array);
			if (array2 != null)
			{
				Console.WriteLine(BitConverter.ToString(array2));
				long num = 0L;
				long num2 = 0L;
				long num3 = 0L;
				// The reply header keeps the version at byte 8 and the sequence at byte 9. Version
				// 1 replies put CSNetID before APNID, while later versions put APNID first and a
				// security value second.
				int num4 = (int)array2[8];
				int num5 = (int)array2[9];
				if (num4 == 1)
				{
					num = (long)BitConverter.ToUInt32(array2, 0);
					num2 = (long)BitConverter.ToUInt32(array2, 4);
				}
				else
				{
					num2 = (long)BitConverter.ToUInt32(array2, 0);
					num3 = (long)BitConverter.ToUInt32(array2, 4);
					// Decryption is tried only when the security value is nonzero and the ID is
					// below uint.MaxValue, and only for a gateway that Load finds.
					if (num3 > 0L && num2 < 4294967295L)
					{
						Gateway gateway = Gateway.Load(num2, null);
						if (gateway != null)
						{
							try
							{
								array2 = velnoRio.ClientApp.DecryptPacket(gateway, array2);
							}
							catch (Exception)
							{
								// On failure the packet stays encrypted, so every field read from
								// byte 10 onward comes from the ciphertext.
								MessageBox.Show("Unable to Decrypt Packet from Gateway");
							}
						}
					}
				}
				// These offsets read from the packet after any decryption: time at 10, response
				// code at 14 (byte 15 is the more flag), message count at 16.
				long num6 = (long)BitConverter.ToUInt32(array2, 10);
				int num7 = (int)array2[14];
				int num8 = (int)BitConverter.ToUInt16(array2, 16);
				// Each entry is inserted at index 0, so the summary inserted next sits above its
				// own hex dump.
				this.response.Items.Insert(0, BitConverter.ToString(array2).Replace("-", ""));
				if (num4 == 1)
				{
					this.response.Items.Insert(0, string.Format("CSNetID:{0} APNID:{1} Version:{2} Time:{3} Response:{4} MessageCount:{5}", new object[]
					{
						num,
						num2,
						num4,
						num6,
						num7,
						num8
					}));
				}
				else
				{
					this.response.Items.Insert(0, string.Format("APNID:{0} Security:{1} Version:{2} Sequence{3} Time:{4} Response:{5} MessageCount:{6}", new object[]
					{
						num2,
						num3,
						num4,
						num5,
						num6,
						num7,
						num8
					}));
				}
				// Response code 11 carries an encrypted key block after the 2-byte count. Bytes 18..49
				// are decrypted with the IV in bytes 50..65 under the gateway type's static key. The first 16
				// decrypted bytes are shown as the key and the rest as the IV.
				if (num7 == 11 && array2.Length > 18)
				{
					Gateway gateway2 = Gateway.Load(num2, null);
					if (gateway2 != null)
					{
						byte[] array3 = new byte[32];
						Array.Copy(array2, 18, array3, 0, 32);
						byte[] array4 = new byte[16];
						Array.Copy(array2, 50, array4, 0, 16);
						byte[] array5 = GW_Encryption.Decrypt128(array3, gateway2.GatewayType.StaticEncryptionKey, array4);
						string text = BitConverter.ToString(array5).Replace("-", "");
						this.response.Items.Insert(0, string.Format("Key:{0} IV:{1}", text.Substring(0, 32), text.Substring(32)));
					}
				}
				if (num7 == 250)
				{
					this.OTA();
				}
				if (num7 == 251)
				{
					// For code 251, the sensor ID for the sensor download loop is read from reply
					// bytes 20..23.
					this.OTASensor((long)BitConverter.ToUInt32(array2, 20));
				}
				if (num7 == 252)
				{
					this.SensorInterpretor();
					return;
				}
			}
			else
			{
				// SendMessage returns null after a connect failure, a timeout, a zero-length read
				// or a UDP error.
				this.response.Items.Insert(0, "Timeout");
			}
		}

		/// <summary>
		/// Pads the body after the 10-byte header to a multiple of 16 with random bytes and stores
		/// the original total length in the last two pad bytes. A fresh random 4-byte IV tail goes
		/// into both the IV and header bytes 4..7, and the output is the header followed by the
		/// ciphertext. DecryptPacket reverses these steps. If any step throws, the error is logged
		/// and the input array is returned as it stands.
		/// </summary>
		private static byte[] EncryptPacket(Gateway sensorGateway, byte[] responseBuffer)
		{
			byte[] result;
			try
			{
				// There must be room for at least the two length bytes. For a 16-byte request the
				// 6-byte body needs 10 pad bytes. For a 25-byte request the 15-byte body would get
				// 1 pad byte, so it gets 17 instead, giving 32 bytes.
				byte[] array = new byte[16 - (responseBuffer.Length - 10) % 16];
				if (array.Length < 2)
				{
					array = new byte[array.Length + 16];
				}
				RandomNumberGenerator random = RandomNumberGenerator.Create();
				random.GetBytes(array);
				Array.Copy(BitConverter.GetBytes(Convert.ToInt16(responseBuffer.Length)), 0, array, array.Length - 2, 2);
				byte[] array2 = new byte[responseBuffer.Length + array.Length - 10];
				Array.Copy(responseBuffer, 10, array2, 0, responseBuffer.Length - 10);
				Array.Copy(array, 0, array2, responseBuffer.Length - 10, array.Length);
				byte[] currentEncryptionIVCounter = sensorGateway.CurrentEncryptionIVCounter;
				byte[] array3 = new byte[4];
				random.GetBytes(array3);
				Array.Copy(array3, 0, currentEncryptionIVCounter, 12, 4);
				// This writes into the caller's array, so the header copied below carries the same
				// IV tail that DecryptPacket later reads from bytes 4..7.
				Array.Copy(array3, 0, responseBuffer, 4, 4);
				byte[] array4 = GW_Encryption.Encrypt128(array2, sensorGateway.CurrentEncryptionKey, currentEncryptionIVCounter);
				byte[] array5 = new byte[array4.Length + 10];
				Array.Copy(responseBuffer, array5, 10);
				Array.Copy(array4, 0, array5, 10, array4.Length);
				result = array5;
			}
			catch (Exception ex)
			{
				ex.Log("TCPServer.EncryptPacket(Gateway sensorGateway, byte[] responseBuffer)");
				result = responseBuffer;
			}
			return result;
		}

		/// <summary>
		/// Takes the IV tail from header bytes 4..7, decrypts everything after byte 10, and reads
		/// the original total length n from the last two plaintext bytes. It returns the 10-byte
		/// header followed by the first n-10 plaintext bytes. Errors are logged and rethrown so
		/// that button3_Click can report them.
		/// </summary>
		private static byte[] DecryptPacket(Gateway sensorGateway, byte[] originalPacket)
		{
			byte[] result;
			try
			{
				byte[] currentEncryptionIVCounter = sensorGateway.CurrentEncryptionIVCounter;
				Array.Copy(originalPacket, 4, currentEncryptionIVCounter, 12, 4);
				byte[] array = new byte[originalPacket.Length - 10];
				Array.Copy(originalPacket, 10, array, 0, array.Length);
				byte[] array2 = GW_Encryption.Decrypt128(array, sensorGateway.CurrentEncryptionKey, currentEncryptionIVCounter);
				int num = (int)BitConverter.ToInt16(array2, array2.Length - 2);
				byte[] array3 = new byte[num];
				Array.Copy(originalPacket, 0, array3, 0, 10);
				Array.Copy(array2, 0, array3, 10, num - 10);
				result = array3;
			}
			catch (Exception ex)
			{
				ex.Log("TCPServer.DecryptPacket(Gateway sensorGateway, byte[] originalPacket)");
				throw ex;
			}
			return result;
		}

		/// <summary>
		/// The copies overlap on purpose. Each write puts a zero high byte one position past its
		/// field, and the next write replaces it. For type 250, more true and count 3, the result
		/// is [12]=250, [13]=1, [14]=3, [15]=0, so this order must be kept.
		/// </summary>
		private void FillRequestHeader(byte[] buffer, long apnID, bool more, int requestType, int messageCount, int sequence)
		{
			// Only the low four bytes of the 8-byte little-endian ID are copied.
			Array.Copy(BitConverter.GetBytes(apnID), 0, buffer, 0, 4);
			switch (Extensions.ToInt(this.cbComVersion.SelectedItem))
			{
			case 1:
				// Version 1 repeats the ID in bytes 4..7 and writes no sequence byte.
				Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(apnID)), 0, buffer, 4, 4);
				buffer[8] = 1;
				break;
			case 2:
			case 4:
			default:
				Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(0)), 0, buffer, 4, 4);
				buffer[8] = (byte)this.cbComVersion.SelectedItem.ToInt();
				// Convert.ToByte throws OverflowException above 255, so the sequence box accepts
				// 0..255 for these versions.
				buffer[9] = Convert.ToByte(sequence);
				break;
			}
			// The power text must parse as a UInt16, or Convert.ToUInt16 throws.
			Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(this.txtPower.Text)), 0, buffer, 10, 2);
			Array.Copy(BitConverter.GetBytes((short)Convert.ToByte(requestType)), 0, buffer, 12, 2);
			Array.Copy(BitConverter.GetBytes((short)Convert.ToByte(more ? 1 : 0)), 0, buffer, 13, 2);
			Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(messageCount)), 0, buffer, 14, 2);
		}

		/// <summary>
		/// Parses the payload text two hex characters per byte, starting at offset 16, so the
		/// header has room. For example, "0A0B" gives 18 bytes with [16]=0x0A and [17]=0x0B.
		/// Odd-length text makes Substring throw at the last character, and non-hex text throws
		/// FormatException.
		/// </summary>
		private byte[] CreateRequest()
		{
			string text = this.txtPayload.Text;
			int length = text.Length;
			byte[] array = new byte[length / 2 + 16];
			for (int i = 0; i < length; i += 2)
			{
				array[i / 2 + 16] = Convert.ToByte(text.Substring(i, 2), 16);
			}
			return array;
		}

		/// <summary>
		/// Parses the payload the same way but with no header room, so "0A0B" gives 2 bytes.
		/// </summary>
		private byte[] CreateHexOnlyRequest()
		{
			string text = this.txtPayload.Text;
			int length = text.Length;
			byte[] array = new byte[length / 2];
			for (int i = 0; i < length; i += 2)
			{
				array[i / 2] = Convert.ToByte(text.Substring(i, 2), 16);
			}
			return array;
		}

		/// <summary>
		/// Downloads an image in chunks with request type 250. The message count field carries the
		/// chunk number, starting at 1. Each reply adds its bytes from offset 18 onward, and the
		/// next chunk number is the reply's count plus one. The loop ends on a timeout or on any
		/// response code other than 250.
		/// </summary>
		private void OTA()
		{
			int num = 1;
			byte[] array = new byte[0];
			while (true)
			{
				// Pumps the message loop so the form can repaint between the blocking sends on the
				// UI thread.
				Application.DoEvents();
				byte[] array2 = new byte[16];
				this.FillRequestHeader(array2, this._APNID, this._More, 250, num, this._Sequence);
				byte[] array3 = this.SendMessage(array2);
				if (array3 == null)
				{
					this.response.Items.Insert(0, "Timeout");
					break;
				}
				long num2 = (long)BitConverter.ToUInt32(array3, 0);
				long num3 = (long)BitConverter.ToUInt32(array3, 4);
				int num4 = (int)BitConverter.ToUInt16(array3, 8);
				long num5 = (long)BitConverter.ToUInt32(array3, 10);
				int num6 = (int)array3[14];
				int num7 = (int)BitConverter.ToUInt16(array3, 16);
				// The format skips indices 1 and 2, so Time shows the value at byte 10.
				this.response.Items.Insert(0, string.Format("CSNetID:{0} Time:{3} Response:{4} MessageCount:{5} Length:{6}", new object[]
				{
					num2,
					num3,
					num4,
					num5,
					num6,
					num7,
					array3.Length
				}));
				if (num6 != 250)
				{
					break;
				}
				// A count of 65533 marks the CRC check against reply bytes 18..21. A match sends
				// 65535 next, and a mismatch sends 65534.
				if (num7 == 65533)
				{
					if (SimpleBIN.Calc_CRC32(array) == BitConverter.ToUInt32(array3, 18))
					{
						num = 65535;
					}
					else
					{
						num = 65534;
					}
				}
				else
				{
					// For example, a 100-byte reply with count 1 adds 82 bytes and requests chunk
					// 2.
					byte[] array4 = new byte[array.Length + array3.Length - 18];
					Array.Copy(array, array4, array.Length);
					Array.Copy(array3, 18, array4, array.Length, array3.Length - 18);
					array = array4;
					num = num7 + 1;
				}
			}
		}

		/// <summary>
		/// Same chunk loop as OTA, but with type 251 and a 20-byte request that carries the sensor
		/// ID in bytes 16..19 after the header.
		/// </summary>
		private void OTASensor(long SensorID)
		{
			int num = 1;
			byte[] array = new byte[0];
			while (true)
			{
				Application.DoEvents();
				byte[] array2 = new byte[20];
				this.FillRequestHeader(array2, this._APNID, this._More, 251, num, this._Sequence);
				Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(SensorID)), 0, array2, 16, 4);
				byte[] array3 = this.SendMessage(array2);
				if (array3 == null)
				{
					this.response.Items.Insert(0, "Timeout");
					break;
				}
				long num2 = (long)BitConverter.ToUInt32(array3, 0);
				long num3 = (long)BitConverter.ToUInt32(array3, 4);
				int num4 = (int)BitConverter.ToUInt16(array3, 8);
				long num5 = (long)BitConverter.ToUInt32(array3, 10);
				int num6 = (int)array3[14];
				int num7 = (int)BitConverter.ToUInt16(array3, 16);
				this.response.Items.Insert(0, string.Format("CSNetID:{0} Time:{3} Response:{4} MessageCount:{5} Length:{6}", new object[]
				{
					num2,
					num3,
					num4,
					num5,
					num6,
					num7,
					array3.Length
				}));
				if (num6 != 251)
				{
					break;
				}
				if (num7 == 65533)
				{
					if (SimpleBIN.Calc_CRC32(array) == BitConverter.ToUInt32(array3, 18))
					{
						num = 65535;
					}
					else
					{
						num = 65534;
					}
				}
				else
				{
					byte[] array4 = new byte[array.Length + array3.Length - 18];
					Array.Copy(array, array4, array.Length);
					Array.Copy(array3, 18, array4, array.Length, array3.Length - 18);
					array = array4;
					num = num7 + 1;
				}
			}
		}

		/// <summary>
		/// Same chunk loop as OTA with type 252. None of these loops encrypt their requests.
		/// </summary>
		private void SensorInterpretor()
		{
			int num = 1;
			byte[] array = new byte[0];
			while (true)
			{
				Application.DoEvents();
				byte[] array2 = new byte[16];
				this.FillRequestHeader(array2, this._APNID, this._More, 252, num, this._Sequence);
				byte[] array3 = this.SendMessage(array2);
				if (array3 == null)
				{
					this.response.Items.Insert(0, "Timeout");
					break;
				}
				long num2 = (long)BitConverter.ToUInt32(array3, 0);
				long num3 = (long)BitConverter.ToUInt32(array3, 4);
				int num4 = (int)BitConverter.ToUInt16(array3, 8);
				long num5 = (long)BitConverter.ToUInt32(array3, 10);
				int num6 = (int)array3[14];
				int num7 = (int)BitConverter.ToUInt16(array3, 16);
				this.response.Items.Insert(0, string.Format("CSNetID:{0} Time:{3} Response:{4} MessageCount:{5} Length:{6}", new object[]
				{
					num2,
					num3,
					num4,
					num5,
					num6,
					num7,
					array3.Length
				}));
				if (num6 != 252)
				{
					break;
				}
				if (num7 == 65533)
				{
					if (SimpleBIN.Calc_CRC32(array) == BitConverter.ToUInt32(array3, 18))
					{
						num = 65535;
					}
					else
					{
						num = 65534;
					}
				}
				else
				{
					byte[] array4 = new byte[array.Length + array3.Length - 18];
					Array.Copy(array, array4, array.Length);
					Array.Copy(array3, 18, array4, array.Length, array3.Length - 18);
					array = array4;
					num = num7 + 1;
				}
			}
		}

		/// <summary>
		/// Resolves the host text through DNS and uses the first address returned. It returns the
		/// reply bytes, or null when no reply arrives.
		/// </summary>
		private byte[] SendMessage(byte[] buffer)
		{
			IPEndPoint iPEndPoint = new IPEndPoint(Dns.GetHostAddresses(this.host.Text)[0], this.port.Text.ToInt());
			byte[] result;
			if (this._IsTCP)
			{
				TcpClient tcpClient = new TcpClient();
				tcpClient.ReceiveBufferSize = 1452;
				try
				{
					tcpClient.Connect(iPEndPoint);
				}
				catch (Exception ex)
				{
					MessageBox.Show("Could Not Connect to Server \r\n" + ex.Message);
					result = null;
					return result;
				}
				NetworkStream stream = tcpClient.GetStream();
				stream.ReadTimeout = 10000;
				stream.Write(buffer, 0, buffer.Length);
				stream.Flush();
				byte[] array = new byte[4096];
				int num = 0;
				try
				{
					// A single Read returns at most 4096 bytes. A read timeout after 10 seconds is
					// swallowed and leaves num at 0, so the method returns null.
					num = stream.Read(array, 0, 4096);
				}
				catch
				{
				}
				tcpClient.Close();
				if (num > 0)
				{
					byte[] array2 = new byte[num];
					Array.Copy(array, array2, num);
					result = array2;
					return result;
				}
			}
			else
			{
				UdpClient udpClient = new UdpClient();
				try
				{
					udpClient.Connect(iPEndPoint);
					udpClient.Send(buffer, buffer.Length);
					DateTime dateTime = DateTime.Now;
					// Polls once per second for up to about 10 seconds, then receives one datagram
					// if one is waiting.
					while (udpClient.Available == 0 && DateTime.Now < dateTime.AddSeconds(10.0))
					{
						Thread.Sleep(1000);
					}
					if (udpClient.Available > 0)
					{
						IPEndPoint iPEndPoint2 = new IPEndPoint(IPAddress.Any, 0);
						byte[] result2 = udpClient.Receive(ref iPEndPoint2);
						result = result2;
						return result;
					}
				}
				catch (Exception)
				{
				}
				finally
				{
					udpClient.Close();
				}
			}
			result = null;
			return result;
		}

		private void button6_Click(object sender, EventArgs e)
		{
			// The server runs off the UI thread. Its failure path uses BeginInvoke because the
			// button can only be touched on the UI thread.
			ThreadStart threadStart = delegate
			{
				try
				{
					this.server.DebugStart();
				}
				catch (Exception ex)
				{
					MessageBox.Show("Could Not Start Server \r\n" + ex.Message);
					base.BeginInvoke(new Action(delegate
					{
						this.button6.Visible = true;
					}));
				}
			};
			this.button6.Visible = false;
			Thread thread = new Thread(threadStart);
			thread.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
			// The server's loop outlives Stop, so it must not keep the process alive after the form closes.
			thread.IsBackground = true;
			thread.Start();
		}

		private void ClientApp_FormClosing(object sender, FormClosingEventArgs e)
		{
			this.server.Stop();
		}

		private void response_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Control && e.KeyCode == Keys.C)
			{
				StringBuilder sb = new StringBuilder();
				foreach (object obj in this.response.SelectedItems)
				{
					sb.AppendLine(obj.ToString());
				}
				// On the UI thread this Invoke runs at once. It copies the selected lines, one per
				// line, as text.
				this.Invoke(new Action(delegate
				{
					Clipboard.SetText(sb.ToString());
				}));
			}
		}

		private void ReportEmail_Click(object sender, EventArgs e)
		{
			try
			{
				// Only this Load and the thread start are inside the try. Exceptions thrown on the
				// worker thread are not caught here.
				List<ReportSchedule> Reports = new List<ReportSchedule>();
				Reports.Add(ReportSchedule.Load(1202L, null));
				ThreadStart threadStart = delegate
				{
					Belvador.AutomatedTasks.ScheduledReportEngine scheduledReportEngine = new Belvador.AutomatedTasks.ScheduledReportEngine();
					Belvador.AutomatedTasks.ScheduledReportEngine.RunReports(Reports);
				};
				Thread thread = new Thread(threadStart);
				thread.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
				thread.Start();
			}
			catch (Exception ex)
			{
				this.response.Items.Add(ex.Message);
			}
		}

		private void Maintenance_Click(object sender, EventArgs e)
		{
			try
			{
				ThreadStart threadStart = delegate
				{
					// The first matching task that is not Ready gets its LastRun set to Frequency
					// plus one minute before now. For example, a one-hour frequency at 12:00 gives
					// 10:59. The task is run after this step, whether or not a match was found.
					foreach (ScheduledTasks current in ScheduledTasks.LoadAll())
					{
						if (current.ClassName.EndsWith("NotifyMaintenanceWindow") && !current.Ready())
						{
							current.LastRun = DateTime.UtcNow.Subtract(current.Frequency);
							current.LastRun = current.LastRun.AddMinutes(-1.0);
							current.Save();
							break;
						}
					}
					Belvador.AutomatedTasks.NotifyMaintenanceWindow notifyMaintenanceWindow = new Belvador.AutomatedTasks.NotifyMaintenanceWindow();
					notifyMaintenanceWindow.Run();
				};
				Thread thread = new Thread(threadStart);
				thread.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
				thread.Start();
			}
			catch (Exception ex)
			{
				this.response.Items.Add(ex.Message);
			}
		}

		private void button1_Click(object sender, EventArgs e)
		{
			// Unlike the server thread, these task threads are foreground threads, so they keep
			// the process alive until they finish.
			ThreadStart threadStart = delegate
			{
				AutomatedTasks.WeatherActivityObservation weatherActivityObservation = new AutomatedTasks.WeatherActivityObservation();
				weatherActivityObservation.Run();
			};
			Thread thread = new Thread(threadStart);
			thread.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
			thread.Start();
		}

		private void button2_Click(object sender, EventArgs e)
		{
			ThreadStart threadStart = delegate
			{
				AutomatedTasks.AutomatedNotifications automatedNotifications = new AutomatedTasks.AutomatedNotifications();
				automatedNotifications.Run();
			};
			Thread thread = new Thread(threadStart);
			thread.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
			thread.Start();
		}

		private void ClientApp_Load(object sender, EventArgs e)
		{
		}

		private void btnEmailRetries_Click(object sender, EventArgs e)
		{
			ThreadStart threadStart = delegate
			{
				Belvador.AutomatedTasks.HXMessageProcessor hXMessageProcessor = new Belvador.AutomatedTasks.HXMessageProcessor();
				hXMessageProcessor.Run();
			};
			Thread thread = new Thread(threadStart);
			thread.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
			thread.Start();
		}

		private void btn_OMF_PI_Test_Click(object sender, EventArgs e)
		{
			// Uses a fixed sensor, subscription and type number, and a one-day message window. It
			// sends the type, container and data payloads to the subscription in that order.
			long sensorID = 814484L;
			Sensor sensor = Sensor.Load(sensorID);
			List<DataMessage> packetCacheMessages = DataMessage.LoadBySensorAndDateRange(sensorID, new DateTime(2021, 11, 8), new DateTime(2021, 11, 9), 10, null);
			long externalDataSubscriptionID = 11275L;
			ExternalDataSubscription externalDataSubscription = ExternalDataSubscription.Load(externalDataSubscriptionID);
			long num = 140L;
			string type = PiIntegrationHelper.GetType(num);
			string text = PiIntegrationHelper.GetContainer(sensor);
			PacketCache packetCache = new PacketCache();
			packetCache.DataMessages = packetCacheMessages;
			string data = PiIntegrationHelper.GetData(packetCache);
			PiIntegrationHelper.SendCall(externalDataSubscription, type, "type", "create");
			PiIntegrationHelper.SendCall(externalDataSubscription, text, "container", "create");
			PiIntegrationHelper.SendCall(externalDataSubscription, data, "data", "create");
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Creates and places the controls and sets their starting text. Send Request parses the
		/// "number-name" command list, and the combo boxes are left unselected until the
		/// constructor sets them.
		/// </summary>
		private void InitializeComponent()
		{
			this.host = new TextBox();
			this.label1 = new Label();
			this.label2 = new Label();
			this.port = new TextBox();
			this.button3 = new Button();
			this.response = new ListBox();
			this.label4 = new Label();
			this.button6 = new Button();
			this.label3 = new Label();
			this.cbCommandType = new ComboBox();
			this.label5 = new Label();
			this.txtAPNID = new TextBox();
			this.cbComVersion = new ComboBox();
			this.label6 = new Label();
			this.label7 = new Label();
			this.txtPower = new TextBox();
			this.label8 = new Label();
			this.txtMessageCount = new TextBox();
			this.label9 = new Label();
			this.chkMore = new CheckBox();
			this.txtPayload = new TextBox();
			this.lblPayload = new Label();
			this.cbProtocol = new ComboBox();
			this.label10 = new Label();
			this.label11 = new Label();
			this.txtSequence = new TextBox();
			this.chkEncryption = new CheckBox();
			this.label12 = new Label();
			this.ReportEmail = new Button();
			this.Maintenance = new Button();
			this.button1 = new Button();
			this.button2 = new Button();
			this.btnEmailRetries = new Button();
			this.btn_OMF_PI_Test = new Button();
			base.SuspendLayout();
			this.host.Location = new Point(55, 10);
			this.host.Name = "host";
			this.host.Size = new Size(111, 20);
			this.host.TabIndex = 0;
			this.host.Text = "127.0.0.1";
			this.label1.AutoSize = true;
			this.label1.Location = new Point(16, 13);
			this.label1.Name = "label1";
			this.label1.Size = new Size(29, 13);
			this.label1.TabIndex = 1;
			this.label1.Text = "Host";
			this.label2.AutoSize = true;
			this.label2.Location = new Point(15, 41);
			this.label2.Name = "label2";
			this.label2.Size = new Size(26, 13);
			this.label2.TabIndex = 3;
			this.label2.Text = "Port";
			this.port.Location = new Point(55, 38);
			this.port.Name = "port";
			this.port.Size = new Size(111, 20);
			this.port.TabIndex = 2;
			this.port.Text = "3000";
			this.button3.Location = new Point(12, 227);
			this.button3.Name = "button3";
			this.button3.Size = new Size(88, 23);
			this.button3.TabIndex = 8;
			this.button3.Text = "Send Request";
			this.button3.UseVisualStyleBackColor = true;
			this.button3.Click += new EventHandler(this.button3_Click);
			this.response.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.response.FormattingEnabled = true;
			this.response.Location = new Point(12, 269);
			this.response.Name = "response";
			this.response.Size = new Size(631, 147);
			this.response.TabIndex = 9;
			this.response.KeyDown += new KeyEventHandler(this.response_KeyDown);
			this.label4.AutoSize = true;
			this.label4.Location = new Point(12, 253);
			this.label4.Name = "label4";
			this.label4.Size = new Size(55, 13);
			this.label4.TabIndex = 11;
			this.label4.Text = "Response";
			this.button6.Location = new Point(106, 227);
			this.button6.Name = "button6";
			this.button6.Size = new Size(103, 23);
			this.button6.TabIndex = 13;
			this.button6.Text = "Start Local Server";
			this.button6.UseVisualStyleBackColor = true;
			this.button6.Click += new EventHandler(this.button6_Click);
			this.label3.AutoSize = true;
			this.label3.Location = new Point(434, 13);
			this.label3.Name = "label3";
			this.label3.Size = new Size(74, 13);
			this.label3.TabIndex = 14;
			this.label3.Text = "Request Type";
			this.cbCommandType.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cbCommandType.FormattingEnabled = true;
			this.cbCommandType.Items.AddRange(new object[]
			{
				"0-Report Data",
				"1-Pending Messages",
				"2-Sensor List",
				"5-Config Reset",
				"6-Location",
				"7-Request ID",
				"8-Send Config",
				"10-Report Stats",
				"11-Startup",
				"14-OTARequestAck",
				"245-Module Update Ack",
				"250-Gateway Bootloader",
				"251-Sensor Bootloader",
				"252-Sensor Interpretor",
				"253-Sensor Firmware Update"
			});
			this.cbCommandType.Location = new Point(521, 10);
			this.cbCommandType.Name = "cbCommandType";
			this.cbCommandType.Size = new Size(121, 21);
			this.cbCommandType.TabIndex = 15;
			this.label5.AutoSize = true;
			this.label5.Location = new Point(194, 13);
			this.label5.Name = "label5";
			this.label5.Size = new Size(43, 13);
			this.label5.TabIndex = 17;
			this.label5.Text = "APN ID";
			this.txtAPNID.Location = new Point(281, 10);
			this.txtAPNID.Name = "txtAPNID";
			this.txtAPNID.Size = new Size(121, 20);
			this.txtAPNID.TabIndex = 16;
			this.txtAPNID.Text = "100";
			this.cbComVersion.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cbComVersion.FormattingEnabled = true;
			this.cbComVersion.Items.AddRange(new object[]
			{
				"1",
				"2",
				"4"
			});
			this.cbComVersion.Location = new Point(281, 36);
			this.cbComVersion.Name = "cbComVersion";
			this.cbComVersion.Size = new Size(121, 21);
			this.cbComVersion.TabIndex = 19;
			this.label6.AutoSize = true;
			this.label6.Location = new Point(194, 39);
			this.label6.Name = "label6";
			this.label6.Size = new Size(66, 13);
			this.label6.TabIndex = 18;
			this.label6.Text = "Com Version";
			this.label7.AutoSize = true;
			this.label7.Location = new Point(194, 90);
			this.label7.Name = "label7";
			this.label7.Size = new Size(37, 13);
			this.label7.TabIndex = 21;
			this.label7.Text = "Power";
			this.txtPower.Location = new Point(281, 87);
			this.txtPower.Name = "txtPower";
			this.txtPower.Size = new Size(121, 20);
			this.txtPower.TabIndex = 20;
			this.txtPower.Text = "0";
			this.label8.AutoSize = true;
			this.label8.Location = new Point(434, 39);
			this.label8.Name = "label8";
			this.label8.Size = new Size(81, 13);
			this.label8.TabIndex = 23;
			this.label8.Text = "Message Count";
			this.txtMessageCount.Location = new Point(519, 36);
			this.txtMessageCount.Name = "txtMessageCount";
			this.txtMessageCount.Size = new Size(121, 20);
			this.txtMessageCount.TabIndex = 22;
			this.txtMessageCount.Text = "0";
			this.label9.AutoSize = true;
			this.label9.Location = new Point(434, 66);
			this.label9.Name = "label9";
			this.label9.Size = new Size(31, 13);
			this.label9.TabIndex = 25;
			this.label9.Text = "More";
			this.chkMore.AutoSize = true;
			this.chkMore.Location = new Point(519, 64);
			this.chkMore.Name = "chkMore";
			this.chkMore.Size = new Size(15, 14);
			this.chkMore.TabIndex = 26;
			this.chkMore.UseVisualStyleBackColor = true;
			this.txtPayload.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.txtPayload.Location = new Point(12, 141);
			this.txtPayload.Multiline = true;
			this.txtPayload.Name = "txtPayload";
			this.txtPayload.Size = new Size(631, 80);
			this.txtPayload.TabIndex = 27;
			this.lblPayload.AutoSize = true;
			this.lblPayload.Location = new Point(12, 125);
			this.lblPayload.Name = "lblPayload";
			this.lblPayload.Size = new Size(88, 13);
			this.lblPayload.TabIndex = 28;
			this.lblPayload.Text = "Request Payload";
			this.cbProtocol.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cbProtocol.FormattingEnabled = true;
			this.cbProtocol.Items.AddRange(new object[]
			{
				"TCP",
				"UDP"
			});
			this.cbProtocol.Location = new Point(68, 64);
			this.cbProtocol.Name = "cbProtocol";
			this.cbProtocol.Size = new Size(98, 21);
			this.cbProtocol.TabIndex = 30;
			this.label10.AutoSize = true;
			this.label10.Location = new Point(16, 67);
			this.label10.Name = "label10";
			this.label10.Size = new Size(46, 13);
			this.label10.TabIndex = 29;
			this.label10.Text = "Protocol";
			this.label11.AutoSize = true;
			this.label11.Location = new Point(434, 90);
			this.label11.Name = "label11";
			this.label11.Size = new Size(56, 13);
			this.label11.TabIndex = 32;
			this.label11.Text = "Sequence";
			this.txtSequence.Location = new Point(519, 87);
			this.txtSequence.Name = "txtSequence";
			this.txtSequence.Size = new Size(121, 20);
			this.txtSequence.TabIndex = 31;
			this.txtSequence.Text = "0";
			this.chkEncryption.AutoSize = true;
			this.chkEncryption.Location = new Point(281, 64);
			this.chkEncryption.Name = "chkEncryption";
			this.chkEncryption.Size = new Size(15, 14);
			this.chkEncryption.TabIndex = 34;
			this.chkEncryption.UseVisualStyleBackColor = true;
			this.label12.AutoSize = true;
			this.label12.Location = new Point(196, 66);
			this.label12.Name = "label12";
			this.label12.Size = new Size(79, 13);
			this.label12.TabIndex = 33;
			this.label12.Text = "Use Encryption";
			this.ReportEmail.Location = new Point(263, 431);
			this.ReportEmail.Name = "ReportEmail";
			this.ReportEmail.Size = new Size(82, 23);
			this.ReportEmail.TabIndex = 35;
			this.ReportEmail.Text = "Run Reports";
			this.ReportEmail.UseVisualStyleBackColor = true;
			this.ReportEmail.Click += new EventHandler(this.ReportEmail_Click);
			this.Maintenance.Location = new Point(351, 431);
			this.Maintenance.Name = "Maintenance";
			this.Maintenance.Size = new Size(82, 23);
			this.Maintenance.TabIndex = 36;
			this.Maintenance.Text = "Maintenance";
			this.Maintenance.UseVisualStyleBackColor = true;
			this.Maintenance.Click += new EventHandler(this.Maintenance_Click);
			this.button1.Location = new Point(139, 431);
			this.button1.Name = "button1";
			this.button1.Size = new Size(118, 23);
			this.button1.TabIndex = 37;
			this.button1.Text = "Run Weather Report";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new EventHandler(this.button1_Click);
			this.button2.Location = new Point(15, 431);
			this.button2.Name = "button2";
			this.button2.Size = new Size(118, 23);
			this.button2.TabIndex = 38;
			this.button2.Text = "Run Weather Alert";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += new EventHandler(this.button2_Click);
			this.btnEmailRetries.Location = new Point(439, 431);
			this.btnEmailRetries.Name = "btnEmailRetries";
			this.btnEmailRetries.Size = new Size(88, 23);
			this.btnEmailRetries.TabIndex = 39;
			this.btnEmailRetries.Text = "HX Processor";
			this.btnEmailRetries.UseVisualStyleBackColor = true;
			this.btnEmailRetries.Click += new EventHandler(this.btnEmailRetries_Click);
			this.btn_OMF_PI_Test.Location = new Point(533, 431);
			this.btn_OMF_PI_Test.Name = "btn_OMF_PI_Test";
			this.btn_OMF_PI_Test.Size = new Size(88, 23);
			this.btn_OMF_PI_Test.TabIndex = 40;
			this.btn_OMF_PI_Test.Text = "OMF PI Test";
			this.btn_OMF_PI_Test.UseVisualStyleBackColor = true;
			this.btn_OMF_PI_Test.Click += new EventHandler(this.btn_OMF_PI_Test_Click);
			base.AutoScaleDimensions = new SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(658, 523);
			this.Controls.Add(this.btn_OMF_PI_Test);
			this.Controls.Add(this.btnEmailRetries);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.Maintenance);
			this.Controls.Add(this.ReportEmail);
			this.Controls.Add(this.chkEncryption);
			this.Controls.Add(this.label12);
			this.Controls.Add(this.label11);
			this.Controls.Add(this.txtSequence);
			this.Controls.Add(this.cbProtocol);
			this.Controls.Add(this.label10);
			this.Controls.Add(this.lblPayload);
			this.Controls.Add(this.txtPayload);
			this.Controls.Add(this.chkMore);
			this.Controls.Add(this.label9);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.txtMessageCount);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.txtPower);
			this.Controls.Add(this.cbComVersion);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.txtAPNID);
			this.Controls.Add(this.cbCommandType);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.button6);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.response);
			this.Controls.Add(this.button3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.port);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.host);
			base.Name = "ClientApp";
			this.Text = "ClientApp";
			base.FormClosing += new FormClosingEventHandler(this.ClientApp_FormClosing);
			base.Load += new EventHandler(this.ClientApp_Load);
			base.ResumeLayout(false);
			base.PerformLayout();
		}
	}
}
