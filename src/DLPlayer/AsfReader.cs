/*
 * Reads an ASF file's header to pull out the text of LA_URL or LAINFO, plus ContentDistributor and
 * CID, from XML stored inside it. AsfReader is a bounded cursor over a shared FileStream that
 * tracks the bytes it may still consume and throws once a read or skip would pass that bound.
 * AsfFile reads each object's GUID and 64-bit size and hands the body size to a callback that must
 * move past the body. AsfEncryptedFile runs this walk from its constructor, decodes UTF-16 XML
 * from two kinds of header child object, and stops at the first XML that yields a URL.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace DLPlayer
{
    /// <summary>
    /// _limit is the number of bytes this reader may still consume and _offset the number consumed;
    /// every successful read or skip moves both. Several readers can share one FileStream with
    /// separate bounds, so they share the stream position but not this bookkeeping.
    /// </summary>
    class AsfReader
    {
        protected const int sizeof_guid = 16;

        protected FileStream _fs;
        protected long _limit;
        protected long _offset;

        string _str_exception;

        public AsfReader(FileStream fs, long limit, string str_exception)
        {
            _fs = fs;
            _limit = limit;
            _offset = 0;
            _str_exception = str_exception;
        }

        /// <summary>
        /// A non-empty message passed to the call wins. A null or empty one falls back to the
        /// constructor default, which AsfFile sets to null.
        /// </summary>
        string GetExcString(string str_exception)
        {
            if (!string.IsNullOrEmpty(str_exception)) return str_exception;
            return _str_exception;
        }

        public void SkipBytes(long count, string str_exception = null)
        {
            // Counts outside 0.._limit are refused before the stream moves, so a bad size taken
            // from the file cannot carry this reader past its bound.
            if (count < 0 || count > _limit)
                throw new Exception(GetExcString(str_exception));

            try
            {
                // The seek is relative, so it starts from wherever the shared stream currently
                // sits, including moves made by other readers.
                _fs.Seek(count, SeekOrigin.Current);
            }
            catch (Exception caught_exc)
            {
                throw new Exception(GetExcString(str_exception), caught_exc);
            }
            _offset += count;
            _limit -= count;
        }

        public byte[] ReadBytes(int count, string str_exception = null)
        {
            if (count < 0 || count > _limit)
                throw new Exception(GetExcString(str_exception));

            byte[] arr = new byte[count];

            int read_len;

            try
            {
                // A single Read call must return all count bytes. A short read, as at end of file,
                // is turned into an error below and is not retried.
                read_len = _fs.Read(arr, 0, count);
            }
            catch (Exception caught_exc)
            {
                throw new Exception(GetExcString(str_exception), caught_exc);
            }
            if (count > read_len)
                throw new Exception(GetExcString(str_exception));

            _offset += count;
            _limit -= count;

            return arr;
        }

        public void ReadGuid(out Guid guid, string str_exception = null)
        {
            // Guid(byte[]) reads the first three fields little-endian, the order in which ASF
            // writes GUIDs.
            byte[] guid_bytes = ReadBytes(sizeof_guid, str_exception);
            guid = new Guid(guid_bytes);
        }

        public void SkipToEnd(string str_exception = null)
        {
            SkipBytes(_limit, str_exception);
        }
    }

    /// <summary>
    /// Every ASF object starts with a 16-byte GUID and an 8-byte size, and that size counts those
    /// 24 bytes as well as the body.
    /// </summary>
    class AsfFile : AsfReader
    {
        static readonly Guid ASF_Header_Object = new Guid("75B22630-668E-11CF-A6D9-00AA0062CE6C");

        protected const int sizeof_size = 8;
        protected const int sizeof_id_n_size = 24;

        const int sizeof_header_object = 30;

        /// <summary>
        /// Set only for the outermost reader, so the very first object read must be the header
        /// object; the flag is cleared after that check.
        /// </summary>
        bool _check_header;

        public AsfFile(FileStream fs, long limit, bool check_header)
            : base(fs, limit, null)
        {
            _check_header = check_header;
        }

        void ReadID(out Guid guid, out long size)
        {
            ReadGuid(out guid, "read error on object id");

            byte[] size_bytes = ReadBytes(sizeof_size, "read error on object size");
            size = BitConverter.ToInt64(size_bytes, 0);

            if (_check_header)
            {
                if (guid != ASF_Header_Object)
                    throw new Exception("header object not found");
                _check_header = false;
            }

            // Turns the stored total into the body size: a stored 30 becomes 6, and a stored value
            // under 24 goes negative and is rejected.
            size -= sizeof_id_n_size;

            if (size < 0)
                throw new Exception("object size error");

            if (size > _limit)
                throw new Exception("size larger than limit");
        }

        /// <summary>
        /// Stops after count_limit objects, when the bound runs out, or when parser returns false.
        /// parser gets each GUID and body size with the stream at the body start, and it must move
        /// past the body before returning; otherwise the next ReadID reads body bytes as a GUID.
        /// </summary>
        public void Parse(Func<Guid, long, bool> parser, int count_limit)
        {
            for (; count_limit > 0 && _limit > 0; --count_limit)
            {
                Guid guid;
                long size;
                ReadID(out guid, out size);
                if (!parser(guid, size))
                    break;
            }
        }

        /// <summary>
        /// Non-header objects are skipped and parsing continues. The header object is opened and
        /// its children go to header_parser, then false ends the outer Parse.
        /// </summary>
        public bool HeaderOnlyParser(Guid guid, long size, Func<Guid, long, bool> header_parser)
        {
            if (guid == ASF_Header_Object)
            {
                string err_msg = "header object size errpr";
                // Six bytes follow the id and size: a 4-byte child count, then 2 bytes that are
                // read and ignored.
                int hdr_etc_size = sizeof_header_object - sizeof_id_n_size;

                if (hdr_etc_size > size)
                    throw new Exception(err_msg);

                byte[] hdr_etc = ReadBytes(hdr_etc_size, err_msg);
                int hdr_count = BitConverter.ToInt32(hdr_etc, 0);

                // Child objects are parsed through a second reader over the same stream, bounded
                // by the rest of the header body. header_parser reads each body through other
                // readers, so the body is taken off this reader's range here.
                AsfFile hdr_file = new AsfFile(_fs, size - hdr_etc_size, check_header: false);
                hdr_file.Parse((child_guid, child_size) =>
                {
                    // The child reader's bookkeeping moves past the body up front, because
                    // header_parser reads the body through other readers and not through hdr_file.
                    hdr_file._offset += child_size;
                    hdr_file._limit -= child_size;
                    return header_parser(child_guid, child_size);
                }, hdr_count);

                return false;
            }

            // skip non-header object
            SkipBytes(size, "size error on skip object");

            return true;
        }
    }

    /// <summary>
    /// Parsing happens in the constructor, so a file whose first object is not the header object,
    /// or whose objects are malformed, throws there. Fields of the LaInfo that no XML supplied stay
    /// null.
    /// </summary>
    class AsfEncryptedFile : AsfFile
    {
        static readonly Guid ASF_Extended_Content_Encryption_Object = new Guid("298AE614-2622-4C17-B935-DAE07EE9289C");
        static readonly Guid ASF_Protection_System_Identifier_Object = new Guid("9A04F079-9840-4286-AB92-E65BE0885F95");
        static readonly Guid ASF_Content_Protection_System_Microsoft_PlayReady = new Guid("F4637010-03C3-42CD-B932-B48ADF3A6A54");

        public struct LaInfo
        {
            public string la_url;
            public string content_distributor;
            public string cid;
        }
        LaInfo _la_info;

        public AsfEncryptedFile(FileStream fs, long limit)
            : base(fs, limit, true)
        {
            Parse(Parser, Int32.MaxValue);
        }

        public LaInfo GetLaInfo()
        {
            return _la_info;
        }

        /// <summary>
        /// Both recognised objects are read through an AsfReader bounded to the body, so lengths
        /// stored inside them cannot run past the object; the outer _offset then advances by the
        /// body size. Returning false once XML yields a URL leaves the rest of the header unread.
        /// </summary>
        public bool EncryptedHeaderParser(Guid guid, long size)
        {
            if (guid == ASF_Extended_Content_Encryption_Object)
            {
                AsfReader rdr = new AsfReader(_fs, size, "Extended Content Encryption object errpr");

                // The body holds a 4-byte data length, then that many bytes of UTF-16LE text. A
                // negative length, or one larger than the body, makes rdr throw with this object's
                // message.
                int data_size_size = 4;
                byte[] data_size_bytes = rdr.ReadBytes(data_size_size);
                int data_size = BitConverter.ToInt32(data_size_bytes, 0);

                byte[] data = rdr.ReadBytes(data_size);

                string str = Encoding.GetEncoding("utf-16LE").GetString(data, 0, data_size);
                // Text that is not well-formed XML throws from XDocument.Parse and is not caught
                // here. XML without a URL element falls through, and the rest of the body is
                // skipped.
                if (GetLaInfoFromString(str, ref _la_info))
                    return false;

                rdr.SkipToEnd();
                _offset += size;
            }
            else if (guid == ASF_Protection_System_Identifier_Object)
            {
                AsfReader rdr = new AsfReader(_fs, size, "Protection System Identifier object errpr");

                Guid protection_system_id;
                rdr.ReadGuid(out protection_system_id);

                if (protection_system_id == ASF_Content_Protection_System_Microsoft_PlayReady)
                {
                    rdr.ReadBytes(sizeof(Int32));   // Byte Record Data Length
                    rdr.ReadBytes(sizeof(Int32));   // Record Count
                    rdr.ReadBytes(sizeof(Int32));   // Byte Header Data Length

                    int sz_sz = sizeof(Int16);
                    byte[] num_sz_bytes = rdr.ReadBytes(sz_sz);
                    Int16 num_rec = BitConverter.ToInt16(num_sz_bytes, 0);

                    for (int i = 0; i < num_rec; ++i)
                    {
                        int rec_type_sz = sizeof(Int16);
                        byte[] rec_type_bytes = rdr.ReadBytes(rec_type_sz);
                        Int16 rec_type = BitConverter.ToInt16(rec_type_bytes, 0);

                        int rec_sz_sz = sizeof(Int16);
                        byte[] rec_sz_bytes = rdr.ReadBytes(rec_sz_sz);
                        // The record length is a signed 16-bit value, so at most 32767; a negative
                        // one makes ReadBytes or SkipBytes throw.
                        Int16 rec_sz = BitConverter.ToInt16(rec_sz_bytes, 0);

                        if (rec_type == 1)      // Rights Management Header, Field Encoding
                        {
                            byte[] rec_bytes = rdr.ReadBytes(rec_sz);
                            string str = Encoding.GetEncoding("utf-16LE").GetString(rec_bytes, 0, rec_sz);
                            if (GetLaInfoFromString(str, ref _la_info))
                                return false;
                        }
                        else
                        {
                            rdr.SkipBytes(rec_sz);
                        }
                    }
                }

                // Consumes any unread tail, including the bodies of other protection systems, so
                // the stream sits at the next child object.
                rdr.SkipToEnd();
                _offset += size;
            }
            else
            {
                // skip object
                SkipBytes(size, "size error on skip object");
            }

            return true;
        }

        /// <summary>
        /// Returns the first element named name, in document order, whose Value (its text including
        /// descendants') is non-empty. Gives false and null when no element has any text.
        /// </summary>
        static bool GetLaInfoFromXml(XDocument doc, XName name, out string info)
        {
            var q = from x in doc.Descendants(name) select x.Value;
            foreach (string str in q)
            {
                if (!string.IsNullOrEmpty(str))
                {
                    info = str;
                    return true;
                }
            }

            info = null;
            return false;
        }

        static bool GetLaInfoFromString(string str, ref LaInfo la_info)
        {
            // Strips a byte-order mark, NUL padding, blanks and '?' from both ends so the decoded
            // buffer parses as XML. Characters inside the text are kept.
            string str_xml = str.Trim('\uFEFF', '\0', ' ', '\t', '?');

            XDocument doc_xml = XDocument.Parse(str_xml);

            string la_url;
            // LA_URL is tried before LAINFO, both only in the root's namespace. With neither,
            // la_info is left untouched and false tells the caller to keep looking.
            if (!GetLaInfoFromXml(doc_xml, doc_xml.Root.Name.Namespace + "LA_URL", out la_url) &&
                !GetLaInfoFromXml(doc_xml, doc_xml.Root.Name.Namespace + "LAINFO", out la_url))
                return false;
            la_info.la_url = la_url;

            string content_distributor;
            // ContentDistributor and CID are tried in the root's namespace and then with no
            // namespace. If both lookups fail, the field keeps any value from an earlier call.
            if (GetLaInfoFromXml(doc_xml, doc_xml.Root.Name.Namespace + "ContentDistributor", out content_distributor))
                la_info.content_distributor = content_distributor;
            else if (GetLaInfoFromXml(doc_xml, "ContentDistributor", out content_distributor))
                la_info.content_distributor = content_distributor;

            string cid;
            if (GetLaInfoFromXml(doc_xml, doc_xml.Root.Name.Namespace + "CID", out cid))
                la_info.cid = cid;
            else if (GetLaInfoFromXml(doc_xml, "CID", out cid))
                la_info.cid = cid;

            return true;
        }

        /// <summary>
        /// Binds EncryptedHeaderParser into the two-argument callback shape that Parse expects.
        /// </summary>
        protected bool Parser(Guid guid, long size)
        {
            return HeaderOnlyParser(guid, size, EncryptedHeaderParser);
        }
    }
}
