/*
 * Holds the fixed tag names and values of the provider protocol's XML messages, so that the code
 * writing a message and the code reading it use the same keys. The header and error response
 * classes build elements with these names through the XML helpers. On reading, they match child
 * tags against these names with a case-insensitive compare, so the casing here decides what is
 * written but not what is accepted. The class has only constants and no state.
 */
using System;

namespace TellaRo.AIM.NetPasswordSDK.APPProtocol
{
	/// <summary>
	/// Summary description for APPConsts.
	/// </summary>
	internal class APPConsts
	{
		#region XML protocol
		#region XML root element
		/// <summary>
		/// Header is written as a direct child of the node passed to APPHeader.WriteToXML, with
		/// ProtocolVersion and ProtocolInfo as its integer children. Loading throws PDKPR003E
		/// unless exactly one Header child exists.
		/// </summary>
		public const string XML_KEY_HEADER 											= "Header";
		public const string XML_KEY_PROTOCOL_VERSION 								= "ProtocolVersion";
		public const string XML_KEY_PROTOCOL_INFO 									= "ProtocolInfo";
		
		public const string XML_KEY_ALL 											= "*";
				
		public const string XML_KEY_MESSAGE											= "Message";
		public const string XML_KEY_ELEMENTS										= "Elements";
		
		/// <summary>
		/// Attribute on the Element node whose value names the message kind, for example
		/// AckResponse or ErrorResponse.
		/// </summary>
		public const string XML_KEY_MESSAGE_ELEMENT_TYPE							= "ElementType";
		/// <summary>
		/// Has the same value as XML_KEY_MESSAGE_ELEMENT below, but the two are separate constants,
		/// so editing one leaves the other unchanged.
		/// </summary>
		public const string XML_KEY_MESSAGE_ELEMENT_BASE							= "Element";

		public const string XML_KEY_REQUEST_BASE 									= "RequestBase";
		public const string XML_KEY_PASSWORD_REQUEST_BASE 							= "PasswordRequest";
		public const string PASSWORD_REQUEST_REQUIRED_PASSWORD_PROPERTIES			= "RequiredProps";
		public const string PASSWORD_REQUEST_REQUIRED_PASSWORD_PROPERTIES_PROPERTY	= "Prop";
		public const string XML_KEY_SDK_TYPE 										= "SdkType";
		public const string XML_KEY_CALL_STACK 										= "AppCallStack";
		public const string XML_KEY_FRAME 											= "StackFrame";
		public const string XML_KEY_FRAME_LEVEL										= "Level";
		public const string XML_KEY_FRAME_METHOD									= "Method";
		public const string XML_KEY_FRAME_ATTR										= "AttributeExists";
		public const string XML_KEY_FRAME_ASSEMBLY									= "ExecutablePath";

		public const string STACK_ASSEMBLY_PREFIX									= "file:///";

		public const string XML_KEY_CONNECTION_TIMEOUT 								= "ConnectionTimeout";

		public const string PASSWORD_REQUEST_APPLICATION_DESCRIPTORS				= "AppDescs";
		public const string PASSWORD_REQUEST_REMOTE_APPLICATION_DESCRIPTORS			= "RemoteAppDescs";
		public const string PASSWORD_REQUEST_PASSWORD_QUERY							= "Query";
		public const string PASSWORD_REQUEST_PASSWORD_QUERY_FORMAT					= "QueryFormat";
		public const string PASSWORD_REQUEST_PASSWORD_QUERY_TYPE					= "QueryType";
		public const string PASSWORD_REQUEST_PASSWORD_LOCK_TIME						= "LockTime";
		
		public const string PASSWORD_REQUEST_TRIGGER								= "GetPwdTrigger";
		public const string PASSWORD_REQUEST_TRIGGER_DEFAULT						= "Application";
		public const string PASSWORD_REQUEST_REQUEST_REASON							= "Reason";

		public const string PASSWORD_REQUEST_APPLICATION_DESCRIPTORS_CRED_FILE_PATH = "CredFilePath";
		public const string PASSWORD_REQUEST_APPLICATION_DESCRIPTORS_CRED_FILE_HASH = "CredFileHash";
		public const string PASSWORD_REQUEST_APPLICATION_DESCRIPTORS_APP_ID			= "AppID";
		public const string PASSWORD_REQUEST_FAIL_REQUEST_ON_PASSWORD_CHANGE		= "FailRequestOnPasswordChange";
		public const string XML_KEY_REQUEST_UUID									= "UUID";
		public const string XML_KEY_MESSAGE_ELEMENT									= "Element";
		//the following consts are meant to be an enum, but it can't be used at the higher layer
		public const string PASSWORD_REQUEST_APPLICATION_ADDRESS					= "ipauth";
		public const string PASSWORD_REQUEST_APPLICATION_HOSTNAME					= "hostnameauth";
		public const string PASSWORD_REQUEST_APPLICATION_OSUSER						= "osuserauth";
		public const string PASSWORD_REQUEST_APPLICATION_PATH						= "pathauth";
		public const string PASSWORD_REQUEST_CERTIFICATE_SN							= "certificatesnauth";
		
		public const string XML_KEY_RESPONSE_BASE 									= "ResponseBase";
		/// <summary>
		/// APPErrorResponse.GetAttribute answers this name with its response ID as a string, and
		/// passes other names on to the base class.
		/// </summary>
		public const string XML_KEY_RESPONSE_BASE_ID								= "ResponseID";

		public const string XML_KEY_PASSWORD_RESPONSE_BASE 							= "PasswordResponse";
		public const string PASSWORD_RESPONSE_PASSWORD_CONTENT						= "Password";
		public const string PASSWORD_RESPONSE_PASSWORD_FLAGS						= "Flags";
		public const string PASSWORD_RESPONSE_PASSWORD_ALT_CONTENT					= "AlterPassword";
		public const string PASSWORD_RESPONSE_PASSWORD_PROPERTIES					= "PassProps";
		public const string PASSWORD_RESPONSE_PASSWORD_CHANGE_IN_PROCESS			= "PasswordChangeInProcess";
		
		/// <summary>
		/// APPAckResponse writes and reads this same text from its own string literals rather than
		/// from this constant, so changing it here alone does not change that message.
		/// </summary>
		public const string XML_KEY_ACK_RESPONSE 									= "AckResponse";

		/// <summary>
		/// APPErrorResponse also uses its own literal for this tag and element type, so this
		/// constant and that literal must be kept equal by hand.
		/// </summary>
		public const string XML_KEY_ERROR_RESPONSE_BASE 							= "ErrorResponse";

		/// <summary>
		/// ErrorCode is read and written as an integer. When it is set by attribute, the value is
		/// parsed, and a non-numeric string such as "abc" raises a PDKPR009E invalid-attribute
		/// exception.
		/// </summary>
		public const string ERROR_RESPONSE_ERROR_CODE								= "ErrorCode";
		/// <summary>
		/// ErrorMsg is carried as plain text and is set by attribute without any conversion.
		/// </summary>
		public const string ERROR_RESPONSE_ERROR_MESSAGE							= "ErrorMsg";
		#endregion XML root element

		/// <summary>
		/// Contant value of the password query type of PSDK key-value query
		/// </summary>
		public const int PASSWORD_QUERY_TYPE_KEY_VALUE = 1;
		#endregion XML protocol

		#region Attribute related strings
		/// <summary>
		/// Seperator of Attribute name in key-value type query
		/// </summary>
		public const string ATTRIBUTE_NAME_KEY_SEPERATOR = ".";
		
		/// <summary>
		/// Separates between attribute and its proeprty
		/// </summary>
		public const string QUERY_ATTRIBUTE_SEPERATOR	= ";";

		/// <summary>
		/// User friendly value of a true attribute property
		/// </summary>
		public const string ATTR_EXISTS	= "Yes";

		/// <summary>
		/// User friendly value of a false attribute property
		/// </summary>
		public const string ATTR_NOT_EXISTS	= "No";
		#endregion Attribute related strings
		
		/// <summary>
		/// Outdated version of encryption algorithm (delevopment version)
		/// </summary>
		public const int ENCRYPTION_ALGO_AES = 1;
		/// <summary>
		/// Outdated key size
		/// </summary>
		public const int KEY_SIZE_128 = 2;
	}
}
