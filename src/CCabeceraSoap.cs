using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using System.Data.OleDb;


namespace AcreditacionWS {
	//Soporte para autorización básica permitiendo que se consuma de forma usuario/password.
	public class CCabeceraSoap : SoapHeader {
		public bool AccesoPermitido;
		/// <summary>
		/// Initialized to empty so an absent header element leaves a string, not null.
		/// </summary>
		public string Username = "";
		public string Password = "";
	}
}
