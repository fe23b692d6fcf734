/*
 * Base holding the URI, credential and auth attributes shared by API sections, with Read to turn a
 * stored value into usable text.
 */
using System;
using System.Xml.Serialization;
using SOLDERA.Common.API;
using torsatra.Common.Util;

namespace soldera.Extractor.DTO
{
    public class StdRESTfulAPIAction : ConfigObj
    {
        [XmlAttribute]
        public string Uri;
        [XmlAttribute]
        public string UserName;
        [XmlAttribute]
        public string Password;

        [XmlAttribute]
        public string AuthType;
        [XmlAttribute]
        public string AuthKey;

        public static string Read(string value)
        {
            string sPassword = EncryptUtil.SafeDecode(value);
            // When SafeDecode returns null or empty, the input is returned unchanged, so a value
            // written in plain text is used as it stands.
            if (!string.IsNullOrEmpty(sPassword)) return sPassword;
            return value;
        }

    }
}
