using System;
using System.Collections;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;

namespace FapCL {

    /// <summary>
    /// Accés a la base de dades (SQL Server) i utilitats comunes del webservice.
    /// </summary>
    public class CInterface {

        public SqlConnection m_sqlConn;

        /// <summary>
        /// Carpeta de les plantilles dels certificats (Web.config), relativa a l'arrel web; acaba amb separador.
        /// </summary>
        public string m_sPathAcreditaciones_IUser = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["m_sPathAcreditaciones_IUser"] ?? "");

        private static readonly string[] m_arrMeses = { "gener", "febrer", "març", "abril", "maig", "juny", "juliol", "agost", "setembre", "octubre", "novembre", "desembre" };

        public bool Connect() {
            try {
                m_sqlConn = new SqlConnection(ConfigurationManager.ConnectionStrings["FapCL"].ConnectionString);
                m_sqlConn.Open();
                return true;
            } catch (Exception ex) {
                guardarError(ex);
                return false;
            }
        }

        public void DisConnect() {
            if (m_sqlConn != null) {
                m_sqlConn.Close();
            }
        }

        /// <summary>
        /// Deixa l'error al registre d'errors del servidor (stderr de l'aplicació).
        /// </summary>
        public void guardarError(Exception ex) {
            Console.Error.WriteLine(DateTime.Now.ToString("s") + " FapCL: " + ex);
        }

        /// <summary>
        /// Nom català del mes (1-12); amb bPreposicion, precedit de "de " o "d'": "de novembre", "d'abril".
        /// </summary>
        public string traduce_Mes(int nMes, bool bPreposicion) {
            string sMes = m_arrMeses[nMes - 1];
            if (!bPreposicion) {
                return sMes;
            }
            return ("aeiou".IndexOf(sMes[0]) >= 0 ? "d'" : "de ") + sMes;
        }

        public CEvento getObj_Evento(ref SqlDataReader sqlReader) {
            return getObj<CEvento>(sqlReader);
        }

        public CPersona recoge_Persona_PorId(int nPersonaId) {
            return recoge<CPersona>("SELECT * FROM Persona WHERE PK_Persona=@PK_Persona", "@PK_Persona", nPersonaId);
        }

        /// <summary>
        /// Persona pel seu NIF. Els altres paràmetres els crides sempre els passen buits ("", -1) i no filtren.
        /// </summary>
        public CPersona recoge_Persona(string sParam1, string sParam2, string sParam3, string sNif, string sParam5, int nParam6) {
            return recoge<CPersona>("SELECT * FROM Persona WHERE Nif=@Nif", "@Nif", sNif);
        }

        public CEvento recoge_Evento_PorId(int nEventoId) {
            return recoge<CEvento>("SELECT * FROM Evento WHERE PK_Evento=@PK_Evento", "@PK_Evento", nEventoId);
        }

        public CCurso_Syravan recoge_CursoSyravan_PorId(int nCursoId) {
            return recoge<CCurso_Syravan>("SELECT * FROM Curso_Syravan WHERE PK_Curso_Syravan=@PK_Curso_Syravan", "@PK_Curso_Syravan", nCursoId);
        }

        public CAcreditacion recoge_AcreditacionPorIdCurso(int nCursoId) {
            return recoge<CAcreditacion>("SELECT * FROM Acreditacion WHERE FK_Curso_Syravan=@FK_Curso_Syravan ORDER BY PK_Acreditacion", "@FK_Curso_Syravan", nCursoId);
        }

        public CDocente recoge_Docente_PorIdPersona(int nPersonaId) {
            return recoge<CDocente>("SELECT * FROM Docente WHERE FK_Persona=@FK_Persona", "@FK_Persona", nPersonaId);
        }

        public CRecinto recoge_Recinto(int nRecintoId) {
            return recoge<CRecinto>("SELECT * FROM Recinto WHERE PK_Recinto=@PK_Recinto", "@PK_Recinto", nRecintoId);
        }

        public CGrupoTrabajo recoge_GrupoTrabajo_PorId(int nGrupoId) {
            return recoge<CGrupoTrabajo>("SELECT * FROM GrupoTrabajo WHERE PK_Grupo_Trabajo=@PK_Grupo_Trabajo", "@PK_Grupo_Trabajo", nGrupoId);
        }

        public CCliente recoge_Cliente_PorId(int nClienteId) {
            return recoge<CCliente>("SELECT * FROM Cliente WHERE PK_Cliente=@PK_Cliente", "@PK_Cliente", nClienteId);
        }

        public ArrayList recogeTodas_EntidadesEvento(int nEventoId) {
            return recogeTodas<CEntidad_Acreditacion>("SELECT * FROM Entidad_Acreditacion WHERE FK_Evento=@FK_Evento ORDER BY PK_Entidad_Acreditacion", "@FK_Evento", nEventoId);
        }

        /// <summary>
        /// Primer registre de la consulta, o null si no n'hi ha cap.
        /// </summary>
        internal T recoge<T>(string sqlQuery, params object[] arrParametros) where T : class, new() {
            ArrayList arrRes = recogeTodas<T>(sqlQuery, arrParametros);
            return arrRes.Count > 0 ? (T)arrRes[0] : null;
        }

        /// <summary>
        /// Tots els registres de la consulta (T = int: la primera columna); arrParametros: nom, valor, nom, valor...
        /// </summary>
        internal ArrayList recogeTodas<T>(string sqlQuery, params object[] arrParametros) where T : new() {
            ArrayList arrRes = new ArrayList();
            if (!Connect()) {
                return arrRes;
            }
            try {
                SqlCommand sqlCommand = new SqlCommand(sqlQuery, m_sqlConn);
                for (int i = 0; i < arrParametros.Length; i += 2) {
                    sqlCommand.Parameters.AddWithValue((string)arrParametros[i], arrParametros[i + 1]);
                }
                using (SqlDataReader sqlReader = sqlCommand.ExecuteReader()) {
                    while (sqlReader.Read()) {
                        arrRes.Add(typeof(T) == typeof(int) ? sqlReader.GetInt32(0) : (object)getObj<T>(sqlReader));
                    }
                }
            } catch (Exception ex) {
                guardarError(ex);
            } finally {
                DisConnect();
            }
            return arrRes;
        }

        /// <summary>
        /// Omple els camps públics de T amb la fila actual: m_nPK_Evento llegeix la columna PK_Evento.
        /// </summary>
        private static T getObj<T>(SqlDataReader sqlReader) where T : new() {
            T obj = new T();
            foreach (FieldInfo camp in typeof(T).GetFields()) {
                object valor = sqlReader[camp.Name.Substring(2).TrimStart("abcdefghijklmnopqrstuvwxyz".ToCharArray())];
                if (valor != DBNull.Value) {
                    camp.SetValue(obj, Convert.ChangeType(valor, camp.FieldType));
                }
            }
            return obj;
        }
    }
}
