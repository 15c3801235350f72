/*
 * Converts CoT Event objects to and from two wire forms: XML through XmlSerializer, and a
 * TakMessage protobuf written after a three-byte prefix and, for the string form, as Base64.
 * Serialize and SerializeBytes pick the form by SerializerType and report failure as an empty
 * string or null instead of throwing. Deserialize tries XML first and falls back to Base64
 * protobuf, passing the parsed message through TakMessageToEvent. In the protobuf form the contact
 * callsign and the track course and speed travel in dedicated fields, while the other Detail
 * children travel as an XML fragment, so EventToTakMessage and TakMessageToEvent split and rejoin
 * the Detail in matching ways.
 */
using CursorOnTarget.Models;
using CursorOnTarget.Models.ATAKProtoBuf;
using CursorOnTarget.Models.Subschemas;
using Google.Protobuf;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;

namespace CursorOnTarget.Utility
{
    public static partial class Serializer
    {
        /// <summary>
        /// Built once and reused by TakMessageToEvent to read the rewrapped detail fragment,
        /// expecting &lt;detail&gt; as its root.
        /// </summary>
        private static readonly XmlSerializer DetailSerializer = new(typeof(Models.Detail), new XmlRootAttribute("detail"));
        /// <summary>
        /// Shared serializer that Deserialize uses whenever no root override is passed.
        /// </summary>
        private static readonly XmlSerializer EventSerializer = new(typeof(Event), new XmlRootAttribute("event"));

        /// <summary>
        /// Maps an Event onto a TakMessage and returns null if any step throws. Scalars are copied
        /// directly, optional strings only when set, and the Detail is split between the XML
        /// fragment and dedicated fields.
        /// </summary>
        private static TakMessage? EventToTakMessage(Event cotEvent)
        {
            try
            {
                // Times become Unix milliseconds through DateTimeOffset, which applies the local
                // offset to DateTime values whose Kind is not Utc; a UTC time 1.5 seconds after
                // the epoch gives 1500. Point decimals are narrowed to double.
                TakMessage takMessage = new()
                {
                    TakControl = new TakControl(),
                    CotEvent = new CotEvent
                    {
                        Type = cotEvent.Type,
                        Uid = cotEvent.Uid,
                        SendTime = (ulong)new DateTimeOffset(cotEvent.Time).ToUnixTimeMilliseconds(),
                        StartTime = (ulong)new DateTimeOffset(cotEvent.Start).ToUnixTimeMilliseconds(),
                        StaleTime = (ulong)new DateTimeOffset(cotEvent.Stale).ToUnixTimeMilliseconds(),
                        How = cotEvent.How,
                        Lat = (double)cotEvent.Point.Latitude,
                        Lon = (double)cotEvent.Point.Longitude,
                        Hae = (double)cotEvent.Point.HeightAboveEllipsoid,
                        Ce = (double)cotEvent.Point.CircularError,
                        Le = (double)cotEvent.Point.LinearError,
                    }
                };

                // Null strings are left unset and keep the protobuf default of empty string, which
                // TakMessageToEvent turns back into null.
                if (cotEvent.Opex != null)
                {
                    takMessage.CotEvent.Opex = cotEvent.Opex;
                }

                if (cotEvent.Qos != null)
                {
                    takMessage.CotEvent.Qos = cotEvent.Qos;
                }

                if (cotEvent.Access != null)
                {
                    takMessage.CotEvent.Access = cotEvent.Access;
                }

                if (cotEvent.Detail != null)
                {
                    takMessage.CotEvent.Detail = new Models.ATAKProtoBuf.Detail();
                    // Contact and Track are saved first because they are cleared below, restored
                    // afterwards, and then written into their own protobuf fields.
                    Models.Subschemas.Contact? detailContact = cotEvent.Detail.Contact;
                    Models.Subschemas.Track? detailTrack = cotEvent.Detail.Track;
                    try
                    {
                        // The empty namespace mapping stops xmlns attributes from being written,
                        // and the settings drop the XML declaration and the byte order mark so
                        // only element markup remains.
                        XmlSerializer serializer = new(typeof(Models.Detail));
                        XmlSerializerNamespaces namespaces = new();
                        namespaces.Add(string.Empty, string.Empty);
                        XmlWriterSettings settings = new()
                        {
                            OmitXmlDeclaration = true,
                            Encoding = new UTF8Encoding(false),
                            NewLineChars = ""
                        };
                        using (MemoryStream memoryStream = new())
                        {
                            using (XmlWriter xmlWriter = XmlWriter.Create(memoryStream, settings))
                            {
                                // Clearing these on the caller's Detail keeps them out of the
                                // fragment; the finally block restores them whether serialization
                                // succeeds or throws.
                                cotEvent.Detail.Contact = null;
                                cotEvent.Detail.Track = null;
                                serializer.Serialize(xmlWriter, cotEvent.Detail, namespaces);
                                memoryStream.Position = 0;
                                // Stripping the wrapper leaves only the child elements:
                                // <detail><remarks>hi</remarks></detail> becomes
                                // <remarks>hi</remarks>, and an empty detail written as <detail />
                                // becomes an empty string.
                                string? xmlDetail = Encoding.UTF8.GetString(memoryStream.ToArray()).Replace("<detail>", "").Replace("</detail>", "").Replace("<detail />", "").Trim();
                                // An empty result leaves XmlDetail unset, so a Detail holding only
                                // Contact or Track sends no fragment.
                                if (xmlDetail != null && xmlDetail.Length > 1)
                                {
                                    takMessage.CotEvent.Detail.XmlDetail = xmlDetail;
                                }
                            }
                        }
                    }
                    catch
                    {
                        // Any failure here abandons the whole message; the finally block still
                        // restores Contact and Track before null is returned.
                        return null;
                    }
                    finally
                    {
                        cotEvent.Detail.Contact = detailContact;
                        cotEvent.Detail.Track = detailTrack;
                    }

                    // Only the callsign is carried, and only when it is non-null; a Contact
                    // without one yields no protobuf contact.
                    if (detailContact != null && detailContact.Callsign != null)
                    {
                        takMessage.CotEvent.Detail.Contact = new Models.ATAKProtoBuf.Contact
                        {
                            Callsign = detailContact.Callsign
                        };
                    }

                    if (detailTrack != null)
                    {
                        takMessage.CotEvent.Detail.Track = new Models.ATAKProtoBuf.Track
                        {
                            Course = (double)detailTrack.Course,
                            Speed = (double)detailTrack.Speed,
                        };
                    }
                }

                return takMessage;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Builds an Event from a TakMessage and returns null if any step throws. Version is fixed
        /// at 2.0, and times are read back from Unix milliseconds as UTC DateTime values.
        /// </summary>
        private static Event? TakMessageToEvent(TakMessage takMessage)
        {
            try
            {
                // Protobuf strings are empty when unset, so empty Opex, Qos and Access become null
                // and are left off when the Event is later written as XML.
                Event cotEvent = new()
                {
                    Version = 2.0M,
                    Type = takMessage.CotEvent.Type,
                    Uid = takMessage.CotEvent.Uid,
                    Time = DateTimeOffset.FromUnixTimeMilliseconds((long)takMessage.CotEvent.SendTime).UtcDateTime,
                    Start = DateTimeOffset.FromUnixTimeMilliseconds((long)takMessage.CotEvent.StartTime).UtcDateTime,
                    Stale = DateTimeOffset.FromUnixTimeMilliseconds((long)takMessage.CotEvent.StaleTime).UtcDateTime,
                    How = takMessage.CotEvent.How,
                    Point = new Point
                    {
                        Latitude = (decimal)takMessage.CotEvent.Lat,
                        Longitude = (decimal)takMessage.CotEvent.Lon,
                        HeightAboveEllipsoid = (decimal)takMessage.CotEvent.Hae,
                        CircularError = (decimal)takMessage.CotEvent.Ce,
                        LinearError = (decimal)takMessage.CotEvent.Le
                    },
                    Opex = takMessage.CotEvent.Opex == string.Empty ? null : takMessage.CotEvent.Opex,
                    Qos = takMessage.CotEvent.Qos == string.Empty ? null : takMessage.CotEvent.Qos,
                    Access = takMessage.CotEvent.Access == string.Empty ? null : takMessage.CotEvent.Access,
                };

                // When the event carries no uid, the contact uid from TakControl stands in for it.
                if (cotEvent.Uid == string.Empty && takMessage.TakControl.ContactUid != string.Empty)
                {
                    cotEvent.Uid = takMessage.TakControl.ContactUid;
                }

                // Without a protobuf detail, the Event keeps Detail null.
                if (takMessage.CotEvent.Detail == null)
                {
                    return cotEvent;
                }

                // The fragment is wrapped back in a detail element so DetailSerializer can read
                // it; a parse failure is ignored and leaves Detail null for the steps below to
                // fill.
                if (takMessage.CotEvent.Detail.XmlDetail != string.Empty)
                {
                    try
                    {
                        using StringReader sr = new("<detail>" + takMessage.CotEvent.Detail.XmlDetail + "</detail>");
                        if (DetailSerializer.Deserialize(sr) is Models.Detail deserialized)
                        {
                            cotEvent.Detail = deserialized;
                        }
                    }
                    catch { }
                }

                // A non-empty callsign creates Detail and Contact when the fragment gave none,
                // then overwrites any callsign the fragment carried.
                if (takMessage.CotEvent.Detail.Contact != null && takMessage.CotEvent.Detail.Contact.Callsign != string.Empty)
                {
                    cotEvent.Detail ??= new Models.Detail();
                    cotEvent.Detail.Contact ??= new Models.Subschemas.Contact();
                    cotEvent.Detail.Contact.Callsign = takMessage.CotEvent.Detail.Contact.Callsign;
                }

                // A track whose course and speed are both zero counts as absent. Unlike the
                // callsign, these values only fill a Track the fragment did not supply; an
                // existing Track is kept as it is.
                if (takMessage.CotEvent.Detail.Track != null && (takMessage.CotEvent.Detail.Track.Course != 0 || takMessage.CotEvent.Detail.Track.Speed != 0))
                {
                    cotEvent.Detail ??= new Models.Detail();
                    cotEvent.Detail.Track ??= new Models.Subschemas.Track
                    {
                        Course = (decimal)takMessage.CotEvent.Detail.Track.Course,
                        Speed = (decimal)takMessage.CotEvent.Detail.Track.Speed,
                    };
                }

                return cotEvent;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the Event as text in the chosen form, or an empty string when conversion throws
        /// or the type is not handled.
        /// </summary>
        public static string Serialize(Event cotEvent, SerializerType serializerType = SerializerType.XML)
        {
            try
            {
                switch (serializerType)
                {
                    case SerializerType.XML:
                        {
                            // XML form: no namespace attributes, no line breaks, and a declaration
                            // marked standalone written before the root element.
                            XmlSerializer serializer = new(typeof(Event));
                            XmlSerializerNamespaces namespaces = new();
                            namespaces.Add(string.Empty, string.Empty);
                            XmlWriterSettings settings = new()
                            {
                                Encoding = Encoding.Default,
                                NewLineChars = ""
                            };
                            using MemoryStream memoryStream = new();
                            using XmlWriter xmlWriter = XmlWriter.Create(memoryStream, settings);
                            xmlWriter.WriteStartDocument(true);
                            serializer.Serialize(xmlWriter, cotEvent, namespaces);
                            // With no line breaks the declaration and root share one line, so CRLF
                            // is inserted between them: "...?><event uid=..." becomes the
                            // declaration, a line break, then "<event uid=...".
                            return Encoding.Default.GetString(memoryStream.ToArray()).Replace("><event", ">\r\n<event");
                        }
                    // Protobuf form: the bytes 0xBF, 0x01, 0xBF go ahead of the encoded message
                    // and the whole is returned as Base64; a null from EventToTakMessage gives an
                    // empty string.
                    case SerializerType.ATAKProtoBuf:
                        {
                            TakMessage? takMessage = EventToTakMessage(cotEvent);
                            if (takMessage == null)
                            {
                                return string.Empty;
                            }
                            using MemoryStream memoryStream = new();
                            takMessage.WriteTo(memoryStream);
                            memoryStream.Position = 0;
                            List<byte> byteArray = new()
                            {
                                0xBF,
                                0x01,
                                0xBF
                            };
                            byteArray.AddRange(memoryStream.ToArray());
                            return Convert.ToBase64String(byteArray.ToArray());
                        }
                    default:
                        return string.Empty;
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Same two forms as Serialize, but returns bytes and null on failure: the XML text
        /// re-encoded with Encoding.Default, or the prefixed protobuf bytes without Base64.
        /// </summary>
        public static byte[]? SerializeBytes(Event cotEvent, SerializerType serializerType = SerializerType.XML)
        {
            try
            {
                switch (serializerType)
                {
                    case SerializerType.XML:
                        {
                            XmlSerializer serializer = new(typeof(Event));
                            XmlSerializerNamespaces namespaces = new();
                            namespaces.Add(string.Empty, string.Empty);
                            XmlWriterSettings settings = new()
                            {
                                Encoding = Encoding.Default,
                                NewLineChars = ""
                            };
                            using MemoryStream memoryStream = new();
                            using XmlWriter xmlWriter = XmlWriter.Create(memoryStream, settings);
                            xmlWriter.WriteStartDocument(true);
                            serializer.Serialize(xmlWriter, cotEvent, namespaces);
                            return Encoding.Default.GetBytes(Encoding.Default.GetString(memoryStream.ToArray()).Replace("><event", ">\r\n<event"));
                        }
                    case SerializerType.ATAKProtoBuf:
                        {
                            TakMessage? takMessage = EventToTakMessage(cotEvent);
                            if (takMessage == null)
                            {
                                return null;
                            }
                            using MemoryStream memoryStream = new();
                            takMessage.WriteTo(memoryStream);
                            memoryStream.Position = 0;
                            List<byte> byteArray = new()
                            {
                                0xBF,
                                0x01,
                                0xBF
                            };
                            byteArray.AddRange(memoryStream.ToArray());
                            return byteArray.ToArray();
                        }
                    default:
                        return null;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Matches the text between a &gt; and the next &lt;, along with the whitespace around it.
        /// Replacing with &gt;$1&lt; trims that text, so "&gt;\n  &lt;point" becomes
        /// "&gt;&lt;point" and "&gt; abc &lt;" becomes "&gt;abc&lt;".
        /// </summary>
        [GeneratedRegex(@">\s*([\S\s]*?)\s*<")]
        private static partial Regex ElementNewlineRegex();

        /// <summary>
        /// Reads an Event from either form. XML is tried first; an exception or a non-Event result
        /// falls through to the protobuf path, and null is returned only when both fail.
        /// </summary>
        public static Event? Deserialize(string packet, XmlRootAttribute? rootAttribute = null)
        {
            Event? result = null;

            try
            {
                // A custom root needs its own serializer; otherwise the shared EventSerializer is
                // used. ElementNewlineRegex removes whitespace between tags before parsing.
                XmlSerializer serializer = rootAttribute == null ? EventSerializer : new(typeof(Event), rootAttribute);
                using StringReader sr = new(ElementNewlineRegex().Replace(packet, ">$1<"));
                if (serializer.Deserialize(sr) is Event xmlResult)
                {
                    result = xmlResult;
                }

                if (result != null)
                {
                    return result;
                }
            }
            catch (Exception)
            { }

            try
            {
                // Text that is not Base64 makes FromBase64String throw, ending in null.
                byte[] packetBytes = Convert.FromBase64String(packet);
                // The prefix is stripped only when the buffer is longer than three bytes and its
                // first and third bytes are 0xBF; the middle byte is not checked, and a buffer
                // without the prefix is parsed whole.
                if (packetBytes.Length > 3 && packetBytes[0] == 0xBF && packetBytes[2] == 0xBF)
                {
                    packetBytes = packetBytes[3..];
                }
                TakMessage? takMessage = null;
                using (MemoryStream memoryStream = new(packetBytes))
                {
                    // ParseFrom throws on malformed data, which the catch below turns into a null
                    // result.
                    takMessage = TakMessage.Parser.ParseFrom(memoryStream);
                }
                if (takMessage != null)
                {
                    // A null from TakMessageToEvent falls through to the final null.
                    Event? tmEvent = TakMessageToEvent(takMessage);
                    if (tmEvent != null)
                    {
                        return tmEvent;
                    }
                }
            }
            catch (Exception)
            { }

            return null;
        }
    }
}
