/*
 * Builds the byte responses that the TCP server returns to gateways and sensors, and records
 * network details that gateways report. Most responses are a copy of the caller's header followed
 * by a two-byte value written with BitConverter, sometimes with extra data after it.
 * ReturnStartupPacket stores a new session key and IV counter on the gateway. EncryptPacket and
 * DecryptPacket then use them on everything past the 10-byte clear prefix, carrying four random IV
 * bytes in prefix bytes 4–7. FileSave, BootLoader, BootLoaderSensor and SensorInterpretor run
 * multi-packet exchanges keyed by a section or message number and keep their state between packets
 * in TimedCache.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Security.Cryptography;

using System.ServiceProcess;

using EllaTix;

using Belvador;


namespace velnoRio

{
    internal partial class TCPServer : ServiceBase
    {
		private static void RecordNetworkInfo(InboundPacket packet, Gateway sensorGateway)
		{
			//parse out netowork info
			if (packet.Version > 1 && packet.Payload.Length >= 4)
			{
				//gateway 1.1.0.0 had a bug where it wasnt sending the network info right so gateways other versions should look different.
				if ((sensorGateway.GatewayTypeID == 17 || sensorGateway.GatewayTypeID == 18) && sensorGateway.GatewayFirmwareVersion == "1.1.0.0")
				{
					sensorGateway.LastKnownDeviceCount = packet.Payload[0];
					sensorGateway.LastKnownNetworkID = packet.Payload[1];
					sensorGateway.LastKnownChannel = packet.Payload[2];

					// Needs at least 6 bytes because byte 5 is read; with exactly 4 or 5 bytes
					// only the first three fields are set.
					if (packet.Payload.Length > 5)
					{
						sensorGateway.CurrentSignalStrength = packet.Payload[3];
						sensorGateway.CellNetworkType = packet.Payload[4];
						sensorGateway.MobileIPAvaliable = packet.Payload[5].ToBool();
					}
				}
				else
				{
					// BitConverter reads bytes 0–1 in machine byte order, so a payload starting
					// 0x05 0x01 gives 261 on a little-endian host.
					sensorGateway.LastKnownDeviceCount = (int)BitConverter.ToInt16(packet.Payload, 0);
					sensorGateway.LastKnownNetworkID = packet.Payload[2];
					sensorGateway.LastKnownChannel = packet.Payload[3];

					if (packet.Payload.Length > 4)
					{
						// Type IDs not listed fall to default and keep their previous signal and
						// cell values.
						switch (sensorGateway.GatewayTypeID)
						{
							case 17:
							case 18:
							case 22:
							case 23:
								sensorGateway.CurrentSignalStrength = packet.Payload[4];
								if (packet.Payload.Length > 5) sensorGateway.CellNetworkType = packet.Payload[5];
								break;
							// For types 24–27 the cell network type sits at byte 6, so byte 5 is
							// skipped and a 6-byte payload sets only the signal strength.
							case 24:
							case 25:
							case 26:
							case 27:
								sensorGateway.CurrentSignalStrength = packet.Payload[4];
								if (packet.Payload.Length > 6) sensorGateway.CellNetworkType = packet.Payload[6];
								break;
							case 30:
							case 32:
							case 36:
								sensorGateway.CurrentSignalStrength = packet.Payload[4];
								if (packet.Payload.Length > 5) sensorGateway.CellNetworkType = packet.Payload[5];
								break;
							default:
								break;
						}
					}
				}
			}
		}


		#region *** Encryption ***

		/// <summary>
		/// Keeps the first 10 bytes of responseBuffer in clear text, pads and encrypts the rest,
		/// and returns prefix plus ciphertext. The last two padding bytes hold the full unpadded
		/// length, which DecryptPacket reads to strip the padding.
		/// </summary>
		private static Byte[] EncryptPacket(Gateway sensorGateway, Byte[] responseBuffer)
		{
			try
			{
				// Pads the encrypted part to a multiple of 16. For a 30-byte buffer the body is 20
				// bytes, 20 % 16 = 4, so 12 bytes of padding give 32.
				Byte[] padding = new Byte[16 - (responseBuffer.Length - 10) % 16];
				// The padding must fit the two length bytes. If only 1 byte was needed, 16 more
				// are added: a 25-byte buffer has a 15-byte body, padding becomes 17, and the
				// total is 32.
				if (padding.Length < 2) padding = new Byte[padding.Length + 16];

				RandomNumberGenerator rnd = RandomNumberGenerator.Create();
				rnd.GetBytes(padding);
				// Stores the original length, prefix included, in the final two padding bytes.
				// Convert.ToInt16 throws for lengths over 32767, and the catch below logs and
				// rethrows.
				Array.Copy(BitConverter.GetBytes(Convert.ToInt16(responseBuffer.Length)), 0, padding, padding.Length - 2, 2);

				Byte[] encryptBuffer = new Byte[responseBuffer.Length + padding.Length - 10];
				Array.Copy(responseBuffer, 10, encryptBuffer, 0, responseBuffer.Length - 10);
				Array.Copy(padding, 0, encryptBuffer, responseBuffer.Length - 10, padding.Length);


				// Only the last four IV bytes change per packet; the first twelve come from the
				// counter set in ReturnStartupPacket.
				Byte[] IV = sensorGateway.CurrentEncryptionIVCounter;


				Byte[] newIVExt = new Byte[4];
				rnd.GetBytes(newIVExt);

				Array.Copy(newIVExt, 0, IV, 12, 4);
				// The same four random bytes go into clear prefix bytes 4–7 so the receiver can
				// rebuild the IV, as DecryptPacket does.
				Array.Copy(newIVExt, 0, responseBuffer, 4, 4);

				Byte[] cipherBytes = GW_Encryption.Encrypt128(encryptBuffer, sensorGateway.CurrentEncryptionKey, IV);

				Byte[] sendBuffer = new Byte[cipherBytes.Length + 10];
				Array.Copy(responseBuffer, sendBuffer, 10);
				Array.Copy(cipherBytes, 0, sendBuffer, 10, cipherBytes.Length);

				return sendBuffer;
			}
			catch (Exception e)
			{
				e.Log("TCPServer.EncryptPacket(Gateway sensorGateway, byte[] responseBuffer)");
				// Rethrows after logging, so callers still see the failure and no partial buffer
				// is returned.
				throw;
			}
		}

		/// <summary>
		/// Reverses EncryptPacket: rebuilds the IV from prefix bytes 4–7, decrypts everything after
		/// byte 10, and uses the trailing length to rebuild the original packet with its clear
		/// prefix.
		/// </summary>
		private static Byte[] DecryptPacket(Gateway sensorGateway, Byte[] originalPacket)
		{
			try
			{
				Byte[] IV = sensorGateway.CurrentEncryptionIVCounter;
				// Must run before Decrypt128 because the IV tail is per-packet and travels in the
				// clear prefix.
				Array.Copy(originalPacket, 4, IV, 12, 4);

				Byte[] encrypedMessageBytes = new Byte[originalPacket.Length - 10];
				Array.Copy(originalPacket, 10, encrypedMessageBytes, 0, encrypedMessageBytes.Length);


				Byte[] messageBytes = GW_Encryption.Decrypt128(encrypedMessageBytes, sensorGateway.CurrentEncryptionKey, IV);
				// The trailing value is the full original length, prefix included. A stored 30
				// means 20 decrypted bytes are kept after the 10 prefix bytes, and the padding is
				// dropped.
				int orginalMessageLength = (int)BitConverter.ToInt16(messageBytes, messageBytes.Length - 2);

				Byte[] originalMessage = new byte[orginalMessageLength];
				Array.Copy(originalPacket, 0, originalMessage, 0, 10);
				Array.Copy(messageBytes, 0, originalMessage, 10, orginalMessageLength - 10);

				return originalMessage;
			}
			catch (Exception e)
			{
				// Logging is off unless the LogDecryptionExceptions setting parses true; the
				// exception is rethrown in both cases.
				if (ConfigData.AppSettings("LogDecryptionExceptions", "False").ToBool())
					e.Log("TCPServer.DecryptPacket(Gateway sensorGateway, byte[] originalPacket) GatewayID: " + sensorGateway.GatewayID + " - ");

				throw e;
			}
		}


		#endregion **** Encryption ***



		#region ***** Gateway Generated Responses *****


		/// <summary>
		/// The incoming ResponseBuffer is replaced at once, so its value is not used. Pending
		/// gateway updates take priority; messages are fetched only when GatewayUpdates returns
		/// null.
		/// </summary>
		private Byte[] SendDownMessages(InboundPacket packet, Gateway sensorGateway, Byte[] Header, Byte[] ResponseBuffer, NetworkStream clientStream)
		{
			ResponseBuffer = GatewayUpdates(sensorGateway, Header, packet.Version);

			if (ResponseBuffer == null)  //no gateway updates
			{
				//** Send down any pending messages - if none send an empty down message packet **
				if (packet.Version == 1) SendAllDownMessages(sensorGateway, Header, clientStream);
				else ResponseBuffer = RetrieveMessages(sensorGateway, packet, Header);

				// Cleared only on the no-update path, after messages were sent or collected; when
				// updates are pending the flag keeps its value.
				sensorGateway.UrgentTraffic = false;  //must be here to allow threads have all sent

			}

			return ResponseBuffer;
		}

		/// <summary>
		/// Handles a chunked file upload in three phases chosen by MessageCount: 0 starts, 65535
		/// finishes, and any other value is a chunk number. The reply is header, a two-byte status
		/// and the two-byte file key that ties later packets to the cached SensorFile.
		/// </summary>
		private Byte[] FileSave(Gateway gateway, Byte[] header, InboundPacket packet)
		{
			Byte[] ResponseBuffer = new Byte[header.Length + 2 + 2];
			Array.Copy(header, 0, ResponseBuffer, 0, header.Length);

			// Payload bytes 0–1 carry the file key on chunk and finish packets. On a start packet
			// this value is overwritten with a new key.
			UInt16 fileKey = BitConverter.ToUInt16(packet.Payload, 0);
			if (packet.MessageCount == 0)
			{
				SensorFile sf = new SensorFile();

				// Start payload layout: sensor ID at bytes 0–3, file size at 4–7, seconds from the
				// fixed epoch at 8–11, chunk size at 12–13.
				sf.SensorID = BitConverter.ToInt32(packet.Payload, 0);
				sf.FileSize = BitConverter.ToInt32(packet.Payload, 4);
				sf.Date = new DateTime(2010, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(BitConverter.ToInt32(packet.Payload, 8));
				sf.ChunkSize = BitConverter.ToInt16(packet.Payload, 12);

				Random random = new Random(DateTime.Now.Millisecond);
				// Random.Next(65535) yields 0–65534, and the loop retries until no cached entry
				// uses the key, so two open uploads never share one.
				fileKey = (UInt16)random.Next(65535);

				while (TimedCache.ContainsKey(fileKey.ToString()))
				{
					fileKey = (UInt16)random.Next(65535);
				}

				// The upload state lives only in the cache, so if no packet finishes it within
				// five minutes later chunks find nothing and get the 65535 reply.
				TimedCache.AddObjectToCach(fileKey.ToString(), sf, new TimeSpan(0, 5, 0));


				Array.Copy(BitConverter.GetBytes(0), 0, ResponseBuffer, header.Length, 2);
				Array.Copy(BitConverter.GetBytes(fileKey), 0, ResponseBuffer, header.Length + 2, 2);

			}
			else if (packet.MessageCount == UInt16.MaxValue)
			{
				// An unknown or expired key skips the save, but the reply still carries 65535 and
				// echoes the key.
				SensorFile sf = TimedCache.RetrieveObject<SensorFile>(fileKey.ToString());
				if (sf != null)
				{
					sf.Save();

					TimedCache.RemoveObject(fileKey.ToString());

					SensorFile.DeleteOld();
				}

				Array.Copy(BitConverter.GetBytes(UInt16.MaxValue), 0, ResponseBuffer, header.Length, 2);
				Array.Copy(BitConverter.GetBytes(fileKey), 0, ResponseBuffer, header.Length + 2, 2);
			}
			else
			{
				SensorFile sf = TimedCache.RetrieveObject<SensorFile>(fileKey.ToString());

				// Chunk payload layout: key at bytes 0–1, data length at 2–3, data from byte 4.
				// Fewer than 4 bytes gives size -1, which fails the check below.
				Int32 size = packet.Payload.Length >= 4 ? BitConverter.ToUInt16(packet.Payload, 2) : -1;

				// Rejects a length larger than the bytes present; a payload of 10 bytes allows at
				// most 6 data bytes.
				if (sf != null && size >= 0 && size <= packet.Payload.Length - 4)
				{
					Byte[] fileBuffer = new byte[size];
					Array.Copy(packet.Payload, 4, fileBuffer, 0, size);

					sf.AddChunk(packet.MessageCount, fileBuffer);

					// Echoing the chunk number acknowledges it; 65535 in the else branch marks the
					// chunk as rejected.
					Array.Copy(BitConverter.GetBytes(Convert.ToInt16(packet.MessageCount)), 0, ResponseBuffer, header.Length, 2);
				}
				else
				{
					Array.Copy(BitConverter.GetBytes(UInt16.MaxValue), 0, ResponseBuffer, header.Length, 2);
				}
				Array.Copy(BitConverter.GetBytes(fileKey), 0, ResponseBuffer, header.Length + 2, 2);
			}
			return ResponseBuffer;
		}

		/// <summary>
		/// Drives a gateway firmware update by section number. 0 sends the bootloader command after
		/// a one-second wait, 65534 is echoed back, 65535 ends the update, and any other value asks
		/// for a chunk of the image.
		/// </summary>
		private Byte[] BootLoader(Gateway gateway, Byte[] header, int section)
		{
			// The flag is cleared on the gateway object only; unlike BootLoaderSensor, no Save
			// follows here.
			if (gateway.ForceToBootloader) gateway.ForceToBootloader = false;
			Byte[] responsePayload;

			switch (section)
			{
				case 0:
					Thread.Sleep(1000);
					responsePayload = GetBootloaderCommand(gateway, header);
					break;
				case 65534:
					responsePayload = new byte[header.Length + 2];
					Array.Copy(header, 0, responsePayload, 0, header.Length);
					Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(65534)), 0, responsePayload, header.Length, 2);
					break;
				case 65535:
					responsePayload = new byte[header.Length + 2];
					Array.Copy(header, 0, responsePayload, 0, header.Length);
					responsePayload[14] = Convert.ToByte(0);
					Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(0)), 0, responsePayload, header.Length, 2);
					// Completion records the type's latest version as the gateway's firmware
					// version without reading it back from the device.
					gateway.GatewayFirmwareVersion = gateway.GatewayType.LatestGatewayVersion;
					break;
				default:
					Byte[] firmware = null;
					UInt32 crc = 0;

					// The enterprise path takes the image and its CRC from the firmware server.
					// The other path caches the image per SKU for FirmwareCacheTime_Minutes,
					// default 5, and computes the CRC itself.
					if (_IsEnterprise)
					{
						firmware = GetBytesForFirmwareFromFirmwareServer(gateway, gateway.SKU, true, ref crc);
					}
					else
					{
						if (TimedCache.ContainsKey("GWFirmware-" + gateway.SKU))
						{
							firmware = TimedCache.RetrieveObject<byte[]>("GWFirmware-" + gateway.SKU);
						}
						else
						{
							TimeSpan minutes = new TimeSpan(0, Convert.ToInt32(ConfigData.AppSettings("FirmwareCacheTime_Minutes", "5")), 0);

							// With no path configured the image is fetched by SKU. A configured
							// path that does not exist leaves firmware null, which produces the
							// zero reply below.
							if (string.IsNullOrWhiteSpace(gateway.GatewayType.LatestGatewayPath))
							{
								firmware = GetBytesForFirmwareFromMEA(gateway.SKU, true);
							}
							else if (File.Exists(gateway.GatewayType.LatestGatewayPath))
							{
								firmware = File.ReadAllBytes(gateway.GatewayType.LatestGatewayPath);
							}

							if (firmware != null)
							{
								TimedCache.AddObjectToCach("GWFirmware-" + gateway.SKU, firmware, minutes);
							}

						}

						if (firmware != null)
						{
							crc = SimpleBIN.Calc_CRC32(firmware);
						}
					}


					if (firmware == null)
					{
						responsePayload = new Byte[header.Length + 2];
						Array.Copy(header, 0, responsePayload, 0, header.Length);
						responsePayload[14] = Convert.ToByte(0);
						Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(0)), 0, responsePayload, header.Length, 2);

					}
					else
					{
						int currentSection = section;
						if (_IsEnterprise)
						{
							// Enterprise section numbers start at 1024, so section 1025 is the
							// first chunk. The reply still echoes the raw section number.
							currentSection = section - 1024;
						}
						// Sections are 1-based. With an OTAChunkSize of 128 and a 300-byte image,
						// sections 1 and 2 send 128 bytes each, section 3 sends the last 44 bytes
						// from offset 256, and section 4 starts at 384, past the end.
						int startLocation = (currentSection - 1) * gateway.GatewayType.OTAChunkSize;

						if (startLocation >= firmware.Length)
						{
							// A request past the end gets the 65533 marker plus the CRC32 of the
							// whole image so the device can verify what it received.
							responsePayload = new Byte[header.Length + 2 + 4];
							Array.Copy(header, 0, responsePayload, 0, header.Length);
							Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(65533)), 0, responsePayload, header.Length, 2);
							Array.Copy(BitConverter.GetBytes(crc), 0, responsePayload, header.Length + 2, 4);
						}
						else if (startLocation + gateway.GatewayType.OTAChunkSize >= firmware.Length)
						{
							responsePayload = new Byte[header.Length + 2 + firmware.Length - startLocation];
							Array.Copy(header, 0, responsePayload, 0, header.Length);
							Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(section)), 0, responsePayload, header.Length, 2);
							Array.Copy(firmware, startLocation, responsePayload, header.Length + 2, firmware.Length - startLocation);
						}
						else
						{
							responsePayload = new Byte[header.Length + 2 + gateway.GatewayType.OTAChunkSize];
							Array.Copy(header, 0, responsePayload, 0, header.Length);
							Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(section)), 0, responsePayload, header.Length, 2);
							Array.Copy(firmware, startLocation, responsePayload, header.Length + 2, gateway.GatewayType.OTAChunkSize);
						}
					}
					break;
			}


			return responsePayload;
		}

		/// <summary>
		/// Same section protocol as BootLoader, applied to one sensor's firmware, which is read
		/// from the type's path for the sensor's ApplicationID. The sensor is saved whenever its
		/// flag or version changes.
		/// </summary>
		private Byte[] BootLoaderSensor(Sensor sensor, Byte[] header, int section)
		{
			if (sensor.ForceToBootloader)
			{
				sensor.ForceToBootloader = false;
				sensor.Save();
			}

			Byte[] responsePayload;

			switch (section)
			{
				case 0:
					Thread.Sleep(1000);
					responsePayload = GetBootloaderSensorCommand(sensor, header);
					break;
				case 65534:
					responsePayload = new byte[header.Length + 2];
					Array.Copy(header, 0, responsePayload, 0, header.Length);
					Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(65534)), 0, responsePayload, header.Length, 2);
					break;
				case 65535:
					responsePayload = new byte[header.Length + 2];
					Array.Copy(header, 0, responsePayload, 0, header.Length);
					responsePayload[14] = Convert.ToByte(0);
					Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(0)), 0, responsePayload, header.Length, 2);
					sensor.FirmwareVersion = sensor.SensorType.LatestFirmwareVersion;
					sensor.Save();
					break;
				default:
					string sensorFirmwarePath = sensor.SensorType.LatestFirmwarePath(sensor.ApplicationID);

					// The cache is checked first. If it holds the key but the entry is gone when
					// retrieved, RetrieveObject returns null and the file is read and cached again
					// for five minutes.
					if (TimedCache.ContainsKey(sensorFirmwarePath) || File.Exists(sensorFirmwarePath))
					{
						Byte[] firmware = TimedCache.RetrieveObject<byte[]>(sensorFirmwarePath);
						if (firmware == null)
						{
							firmware = File.ReadAllBytes(sensorFirmwarePath);
							TimedCache.AddObjectToCach(sensorFirmwarePath, firmware, new TimeSpan(0, 5, 0));
						}

						int startLocation = (section - 1) * sensor.SensorType.OTAChunkSize;

						if (startLocation >= firmware.Length)
						{
							responsePayload = new Byte[header.Length + 2 + 4];
							Array.Copy(header, 0, responsePayload, 0, header.Length);
							Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(65533)), 0, responsePayload, header.Length, 2);
							// The CRC is computed over the whole image on each end-of-image
							// request.
							Array.Copy(BitConverter.GetBytes(SimpleBIN.Calc_CRC32(firmware)), 0, responsePayload, header.Length + 2, 4);
						}
						else if (startLocation + sensor.SensorType.OTAChunkSize >= firmware.Length)
						{
							responsePayload = new Byte[header.Length + 2 + firmware.Length - startLocation];
							Array.Copy(header, 0, responsePayload, 0, header.Length);
							Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(section)), 0, responsePayload, header.Length, 2);
							Array.Copy(firmware, startLocation, responsePayload, header.Length + 2, firmware.Length - startLocation);
						}
						else
						{
							responsePayload = new Byte[header.Length + 2 + sensor.SensorType.OTAChunkSize];
							Array.Copy(header, 0, responsePayload, 0, header.Length);
							Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(section)), 0, responsePayload, header.Length, 2);
							Array.Copy(firmware, startLocation, responsePayload, header.Length + 2, sensor.SensorType.OTAChunkSize);
						}
					}
					else
					{
						responsePayload = new Byte[header.Length + 2];
						Array.Copy(header, 0, responsePayload, 0, header.Length);
						responsePayload[14] = Convert.ToByte(0);
						Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(0)), 0, responsePayload, header.Length, 2);
					}
					break;
			}


			return responsePayload;
		}

		/// <summary>
		/// Sends the gateway type's sensor interpreter image with the same section protocol and
		/// chunk layout as BootLoaderSensor. Completion records the type's interpreter version on
		/// the gateway.
		/// </summary>
		private Byte[] SensorInterpretor(Gateway gateway, byte[] header, int section)
		{
			if (gateway.SendSensorInterpretor) gateway.SendSensorInterpretor = false;

			Byte[] responsePayload;

			switch (section)
			{
				case 0:
					Thread.Sleep(1000);
					responsePayload = GetSensorInterpretorCommand(gateway, header);
					break;
				case 65534:
					responsePayload = new byte[header.Length + 2];
					Array.Copy(header, 0, responsePayload, 0, header.Length);
					Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(65534)), 0, responsePayload, header.Length, 2);
					break;
				case 65535:
					responsePayload = new byte[header.Length + 2];
					Array.Copy(header, 0, responsePayload, 0, header.Length);
					responsePayload[14] = Convert.ToByte(0);
					Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(0)), 0, responsePayload, header.Length, 2);
					gateway.SensorInterpretorVersion = gateway.GatewayType.SensorInterpretorVersion;
					break;
				default:

					if (TimedCache.ContainsKey(gateway.GatewayType.SensorInterpretorPath) || File.Exists(gateway.GatewayType.SensorInterpretorPath))
					{
						Byte[] firmware = TimedCache.RetrieveObject<byte[]>(gateway.GatewayType.SensorInterpretorPath);
						if (firmware == null)
						{
							firmware = File.ReadAllBytes(gateway.GatewayType.SensorInterpretorPath);
							TimedCache.AddObjectToCach(gateway.GatewayType.SensorInterpretorPath, firmware, new TimeSpan(0, 5, 0));
						}

						int startLocation = (section - 1) * gateway.GatewayType.OTAChunkSize;

						if (startLocation >= firmware.Length)
						{
							responsePayload = new Byte[header.Length + 2 + 4];
							Array.Copy(header, 0, responsePayload, 0, header.Length);
							Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(65533)), 0, responsePayload, header.Length, 2);
							Array.Copy(BitConverter.GetBytes(SimpleBIN.Calc_CRC32(firmware)), 0, responsePayload, header.Length + 2, 4);
						}
						else if (startLocation + gateway.GatewayType.OTAChunkSize >= firmware.Length)
						{
							responsePayload = new Byte[header.Length + 2 + firmware.Length - startLocation];
							Array.Copy(header, 0, responsePayload, 0, header.Length);
							Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(section)), 0, responsePayload, header.Length, 2);
							Array.Copy(firmware, startLocation, responsePayload, header.Length + 2, firmware.Length - startLocation);
						}
						else
						{
							responsePayload = new Byte[header.Length + 2 + gateway.GatewayType.OTAChunkSize];
							Array.Copy(header, 0, responsePayload, 0, header.Length);
							Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(section)), 0, responsePayload, header.Length, 2);
							Array.Copy(firmware, startLocation, responsePayload, header.Length + 2, gateway.GatewayType.OTAChunkSize);
						}
					}
					else
					{
						responsePayload = new Byte[header.Length + 2];
						Array.Copy(header, 0, responsePayload, 0, header.Length);
						responsePayload[14] = Convert.ToByte(0);
						Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(0)), 0, responsePayload, header.Length, 2);
					}
					break;
			}

			return responsePayload;

		}


		/// <summary>
		/// Header plus a zero status. Unlike ReturnEmptyAck it also clears index 14, which matters
		/// only when the header extends past that index.
		/// </summary>
		private Byte[] ReturnZeroAck(Byte[] header)
		{
			Byte[] responsePayload = new Byte[header.Length + 2];
			Array.Copy(header, 0, responsePayload, 0, header.Length);
			Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(0)), 0, responsePayload, header.Length, 2);
			responsePayload[14] = Convert.ToByte(0);

			return responsePayload;
		}

		/// <summary>
		/// The two bytes after the header stay zero because new arrays are zero-filled.
		/// </summary>
		private Byte[] ReturnEmptyAck(Byte[] header)
		{
			Byte[] responsePayload = new Byte[header.Length + 2];
			Array.Copy(header, 0, responsePayload, 0, header.Length);

			return responsePayload;
		}

		private Byte[] ReturnEmptyDownMessageAck(Byte[] header)
		{
			Byte[] responsePayload = new Byte[header.Length + 2];
			Array.Copy(header, 0, responsePayload, 0, header.Length);
			responsePayload[14] = (Byte)1; //always a boolean more flag. This flag is for down messages
			responsePayload[15] = (Byte)0; //Count 0 for this payload, no down messages

			return responsePayload;
		}

		/// <summary>
		/// Uses the gateway's own key unless it matches either 16-byte pattern tested here; in that
		/// case the type's static key is used. A new session key and IV counter are stored on the
		/// gateway and sent encrypted under that chosen key. If no key is available the reply is
		/// just the header and a zero status.
		/// </summary>
		private Byte[] ReturnStartupPacket(Gateway gateway, Byte[] header)
		{
			Byte[] responsePayload;

			Byte[] encryptionKeyToEncryptWith = gateway.SecurityKey;

			if (gateway.EqualToSecurityKey(new Byte[16]) || gateway.EqualToSecurityKey(new Byte[] { 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255 })) //object fac key or blank
				encryptionKeyToEncryptWith = gateway.GatewayType.StaticEncryptionKey;


			if (encryptionKeyToEncryptWith != null)
			{
				gateway.CurrentEncryptionKey = GW_Encryption.KeyGenerator();
				gateway.CurrentEncryptionIVCounter = GW_Encryption.IVGenerator();

				responsePayload = new Byte[header.Length + 2 + 48];

				Byte[] IV = GW_Encryption.IVGenerator();
				// Block layout: 16 session-key bytes, then the first 12 IV-counter bytes, then
				// bytes 12–15 of the wrapping key. Only 12 counter bytes are needed because
				// EncryptPacket and DecryptPacket overwrite the last four on each packet.
				byte[] dataBlock = new Byte[32];


				Array.Copy(gateway.CurrentEncryptionKey, 0, dataBlock, 0, 16);
				Array.Copy(gateway.CurrentEncryptionIVCounter, 0, dataBlock, 16, 12);
				Array.Copy(encryptionKeyToEncryptWith, 12, dataBlock, 28, 4);

				dataBlock = GW_Encryption.Encrypt128(dataBlock, encryptionKeyToEncryptWith, IV);

				Array.Copy(dataBlock, 0, responsePayload, header.Length + 2, 32);
				// A fresh IV encrypts this block and follows it in the clear, making the payload
				// 32 + 16 = 48 bytes.
				Array.Copy(IV, 0, responsePayload, header.Length + 2 + 32, 16);
			}
			else
			{
				responsePayload = new Byte[header.Length + 2];
			}
			Array.Copy(header, 0, responsePayload, 0, header.Length);
			Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(0)), 0, responsePayload, header.Length, 2);


			return responsePayload;
		}

		/// <summary>
		/// Key exchange for newer startups. It needs at least 68 payload bytes, a key string
		/// without the tested pattern, and encryption enabled; otherwise the reply is only header
		/// and zero status.
		/// </summary>
		private Byte[] ReturnStartupPacketEDHCe(Gateway gateway, InboundPacket packet, Byte[] header)
		{
			Byte[] responsePayload;

			if (packet.Payload.Length >= 68 && !gateway.SecurityKeyString.Contains("00000000000000000000000000000001") && BelvadorUtil.UseEncryption()) //new gateway with startup 2.0+ version
			{
				Byte[] gatewayPublicKey = new byte[64];
				// The gateway's 64-byte public key sits at payload bytes 4–67.
				Array.Copy(packet.Payload, 4, gatewayPublicKey, 0, 64);

				Byte[] publicKeyMessage = gateway.GenerateNewEncryptionKeys(gatewayPublicKey);

				responsePayload = new byte[header.Length + 2 + 64];
				// Only the first 64 bytes of the returned message are sent after the status.
				Array.Copy(publicKeyMessage, 0, responsePayload, header.Length + 2, 64);

				// Cleared once the exchange message has been built and copied into the reply.
				gateway.ServerPublicKey = null;

				if (_IsEnterprise)
				{
					// Enterprise firmware cached for this gateway is discarded after a key
					// exchange.
					FirmwareCache.ClearForGateway(gateway.GatewayID);
				}

			}
			else
			{
				responsePayload = new Byte[header.Length + 2];
			}
			Array.Copy(header, 0, responsePayload, 0, header.Length);
			Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(0)), 0, responsePayload, header.Length, 2);

			return responsePayload;
		}

		private Byte[] SetGatewayToDefault(Gateway gateway, byte[] header)
		{
			// The type change happens before ResetToDefault and Save run.
			if (gateway.GatewayTypeID == 3) gateway.GatewayTypeID = 5; //should be a APN at this point...

			gateway.ResetToDefault(false);
			gateway.MarkClean(false);
			gateway.Save();


			Byte[] responsePayload = new Byte[header.Length + 2];
			Array.Copy(header, 0, responsePayload, 0, header.Length);
			Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(0)), 0, responsePayload, header.Length, 2);

			return responsePayload;
		}

		private Byte[] SensorIDList(Gateway gateway, InboundPacket packet, byte[] header)
		{
			bool more = false;
			int MaxSensorCount = 100;
			Version tmpVersion;
			// If parsing fails, tmpVersion stays null, the cap remains 100, and the later version
			// comparison is false, so no more flag is written.
			if (Version.TryParse(gateway.APNFirmwareVersion, out tmpVersion)
				&& tmpVersion >= new Version("2.2.0.0"))
				MaxSensorCount = 500;

			int count = 0;

			List<Sensor> Sensors = new List<Sensor>();

			CSNet network = CSNet.Load(gateway.CSNetID);
			if (network != null && !network.HoldingOnlyNetwork)
			{
				foreach (Sensor sn in network.Sensors)
				{
					if (sn.SensorTypeID == 4) continue;	// Don't send the device id down.  The device doesn't need to know itsself

					count++;
					if (count > packet.MessageCount)
					{
						// Hitting the cap ends the list without setting more, so the gateway sees
						// a final page.
						if (count > MaxSensorCount)
							break;

						Sensors.Add(sn);

						if (Sensors.Count > 199)
						{
							more = true;
							break;
						}
					}
				}
			}

			// An empty list for gateway types up to 2 still sends one entry with ID 1.
			if (Sensors.Count == 0 && gateway.GatewayTypeID <= 2)
			{
				Sensors.Add(new Sensor() { SensorID = 1 }); //we are assuming we want to push down the Gateway only
			}



			// Reply: header, a two-byte count, then each ID as four bytes in list order.
			Byte[] responsePayload = new Byte[header.Length + 2 + (Sensors.Count * 4)];
			Array.Copy(header, 0, responsePayload, 0, header.Length);
			Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(Sensors.Count)), 0, responsePayload, header.Length, 2);


			int i = header.Length + 2;
			foreach (Sensor s in Sensors)
			{
				Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(s.SensorID)), 0, responsePayload, i, 4);
				i = i + 4;
			}

			if (tmpVersion >= new Version("2.2.0.0"))
			{
				// Newer firmware reads the more flag at index 15, which is written over whatever
				// the header or count put there.
				responsePayload[15] = Convert.ToByte(more);
			}

			return responsePayload;
		}

		/// <summary>
		/// Reply is header plus 14 bytes. The first six stay zero, GatewayID goes at offset 6 and
		/// SensorID at offset 10 after the header.
		/// </summary>
		private Byte[] WIFIInfo(Byte[] header, Gateway sensorGateway)
		{
			Byte[] responsePayload = new Byte[header.Length + 2 + 12];
			Array.Copy(header, 0, responsePayload, 0, header.Length);

			Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(sensorGateway.GatewayID)), 0, responsePayload, header.Length + 6, 4);
			Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(sensorGateway.SensorID)), 0, responsePayload, header.Length + 10, 4);

			return responsePayload;
		}

		/// <summary>
		/// Writes each pending message as its own frame straight to the stream. Nothing here passes
		/// through EncryptPacket, and this method returns nothing.
		/// </summary>
		private void SendAllDownMessages(Gateway gateway, Byte[] header, NetworkStream clientStream)
		{
			List<OutboundMessageInfo> outboundMessages = RetrieveMessages(gateway);

			foreach (OutboundMessageInfo messageInfo in outboundMessages)
			{
				Byte[] responsePayload = null;
				if (messageInfo.SensorToUpdateFirmware != null)
				{
					// A message naming a sensor for a firmware update is replaced by that sensor's
					// bootloader command instead of the message bytes.
					responsePayload = GetBootloaderSensorCommand(messageInfo.SensorToUpdateFirmware, header);
				}
				else
				{
					responsePayload = new Byte[header.Length + 2 + messageInfo.Messages.Length];
					Array.Copy(header, 0, responsePayload, 0, header.Length);
					Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(messageInfo.Count)), 0, responsePayload, header.Length, 2);
					Array.Copy(messageInfo.Messages, 0, responsePayload, header.Length + 2, messageInfo.Messages.Length);
					responsePayload[15] = Convert.ToByte(messageInfo.More);
				}

				TimeSpan t = DateTime.UtcNow.Subtract(new DateTime(2010, 1, 1, 0, 0, 0, DateTimeKind.Utc));
				UInt32 secondsSendOn = (UInt32)t.TotalSeconds;
				// Bytes 10–13 of every frame are overwritten with the send time, in whole seconds
				// from the same epoch FileSave uses, after the header was copied in.
				Array.Copy(BitConverter.GetBytes(secondsSendOn), 0, responsePayload, 10, 4);


				clientStream.Write(responsePayload, 0, responsePayload.Length);
				clientStream.Flush();
				Thread.Sleep(1000); //Without a short pause we have seen gateways have issues receiving mutliple down messages.
			}

		}

		#endregion
    }
}
