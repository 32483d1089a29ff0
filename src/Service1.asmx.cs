/*
 * Builds PDF certificates and lists a person's accredited activities over SOAP. Each web method
 * first compares the caller's user and pw with two app settings. The two PDF methods then load the
 * person, event, activity and course through the shared CInterface facade. They choose a
 * background image and an RTF text template from a folder hierarchy, fill placeholder tags and
 * draw onto the shared C1PdfDocument. They save the file under the application root and return its
 * public URL, an empty string or a message. The listing methods walk a person's registrations or
 * teaching sessions and return ArrayLists of WS_Formacion rows. Member fields carry the loaded
 * records between the steps of one call.
 */
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using System;
using System.Drawing;
using System.Drawing.Imaging;

using System.Data.SqlClient;
using System.Configuration;
using System.Security.Cryptography;
using FapCL;
using System.Drawing.Printing;
using System.IO;
using C1.C1Pdf;

namespace AcreditacionWS {

    /// <summary>
    /// Exposes each WebMethod member as a SOAP operation. The binding attribute declares
    /// conformance to WS-I Basic Profile 1.1, which ASP.NET checks when it describes the service.
    /// </summary>
    [WebService(Namespace = "http://acreditacion.example")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    public class Service1 : System.Web.Services.WebService
    {
        /// <summary>
        /// Names the two kinds of certificate holder, attendees and teachers. The web methods
        /// receive the kind as the string sTipo, either "Alumne" or "Docent".
        /// </summary>
        public enum TipoAcreditacion { Asistentes, Docentes };

        /// <summary>
        /// Person the certificate or listing is for. Each web method sets it from an id or a NIF
        /// before any later step reads its key and name fields.
        /// </summary>
        private CPersona m_CPersona = null;
        /// <summary>
        /// Event the activity belongs to. The PDF methods load it by id, and get_Docencia reassigns
        /// it for every teaching session it visits.
        /// </summary>
        private CEvento m_Cevento = null;
        /// <summary>
        /// Accreditation of the activity's course, loaded only by get_Acreditacion. Its latest
        /// state supplies the certificate reference, and its credits feed the credits box.
        /// </summary>
        private CAcreditacion m_CAcreditacion = null;
        /// <summary>
        /// Teacher's session row, found only when sTipo is "Docent". It supplies the teacher's own
        /// hours and the date row to print.
        /// </summary>
        private CDocente_FechaActividadEvento m_CDocente_FechaAct_Evento = null;
        /// <summary>
        /// Date row of an activity. For in-person courses that are not marked as required, its
        /// start and end decide the printed day and the morning or afternoon suffix.
        /// </summary>
        private CFecha_Actividad_Evento m_CFechaAct_Evento = null;
        /// <summary>
        /// Activity inside the event. Its course key drives both the course lookup and the
        /// accreditation lookup.
        /// </summary>
        private CActividad_Evento m_CActividad = null;
        /// <summary>
        /// Teacher record found from the person's key. It is needed to look up the teacher's
        /// session for the given date.
        /// </summary>
        private CDocente m_CDocente = null;

        public CCabeceraSoap m_cCabeceraSoap;

        /// <summary>
        /// Starts as landscape A4, whose 842 by 595 point size matches the rectangles in
        /// get_Acreditacion. get_CertificadoAsistencia switches it to portrait before drawing.
        /// </summary>
        public C1PdfDocument pdf = new C1PdfDocument(PaperKind.A4Rotated);
        /// <summary>
        /// Facade used for every lookup of persons, events, courses, venues, groups and clients. It
        /// also provides the template base path, month names, connection handling and error
        /// logging.
        /// </summary>
        private CInterface ifaceFap = new CInterface();
        /// <summary>
        /// Starts as an empty course object. The PDF methods replace it with the lookup result only
        /// when an activity was found.
        /// </summary>
        private CCurso_Syravan m_CCursoSyravan = new CCurso_Syravan();

        /// <summary>
        /// DADES USUARI
        /// </summary>
        public string m_sSoapUsrName = ConfigurationManager.AppSettings["m_sSoapUsrName"];
        /// <summary>
        /// Read from the appSettings key of the same name. Every web method compares the caller's
        /// pw with it using plain string equality.
        /// </summary>
        public string m_sSoapPassword = ConfigurationManager.AppSettings["m_sSoapPassword"];


        /// <summary>
        /// Only creates the header object. All data loading happens inside the web methods.
        /// </summary>
        public Service1() {
            m_cCabeceraSoap = new CCabeceraSoap();
        }

        #region WebMethods

        /// <summary>
        /// Returns the URL of a landscape accreditation certificate with a separate credits box. It
        /// returns an empty string when required data is missing, the exception message when
        /// something throws, or a Catalan notice when the credentials do not match. The person
        /// comes from nIdPersona when it is positive, otherwise from the normalised NIF.
        /// </summary>
        [WebMethod]
        public String get_Acreditacion(int nIdEvento, int nIdActividad, int nIdPersona, int nFechaId, string sTipo, string nif, string user, string pw)
        {

            // The empty string is the "nothing produced" result that every early return in this
            // method hands back.
            String sUrlPDF = "";

            // Both values must equal the configured ones exactly. Otherwise the method skips all
            // work and returns the notice at the end.
            if (user == m_sSoapUsrName && pw == m_sSoapPassword)
            {
                try {
                    // A positive id wins over the NIF. The NIF has its spaces and hyphens removed
                    // first, so " A 1-2 " is searched as "A12". If the id is not positive and the
                    // NIF is empty, m_CPersona keeps whatever value it already had.
                    if (nIdPersona > 0) {
                        m_CPersona = ifaceFap.recoge_Persona_PorId(nIdPersona);
                    } else if (nif != "") {
                        m_CPersona = ifaceFap.recoge_Persona("", "", "", nif.Trim().Replace(" ", "").Replace("-", ""), "", -1);
                    }

                    // The activity is looked up only inside this event. An unknown event therefore
                    // leaves m_CActividad unset and stops the method at the null check below.
                    m_Cevento = ifaceFap.recoge_Evento_PorId(nIdEvento);
                    if (m_Cevento != null) {
                        m_CActividad = m_Cevento.recoge_Actividad(nIdActividad);
                    }

                    // The course and the accreditation are both keyed by the activity's course
                    // foreign key, so they always describe the same course.
                    if (m_CActividad != null) {
                        m_CCursoSyravan = ifaceFap.recoge_CursoSyravan_PorId(m_CActividad.m_nFK_Curso_Syravan);
                        m_CAcreditacion = ifaceFap.recoge_AcreditacionPorIdCurso(m_CActividad.m_nFK_Curso_Syravan);
                    }



                    string sUrl = "";

                    // All five records must be present. If any is null, the method returns the
                    // empty string from the else branch further down.
                    if (m_Cevento != null && m_CPersona != null && m_CAcreditacion != null && m_CActividad != null && m_CCursoSyravan != null) {
                        ///Encabezado del documento con metadatos
                        pdf.DocumentInfo.Title = "Certificat Acreditació Activitats SyraVan";

                        // The body font is passed to every DrawStringRtf call. The RTF content
                        // itself may still override the font in places.
                        Font body = new Font("Trebuchet MS", 10, FontStyle.Regular);

                        //Differents marges, punts referencia i tamany del text.
                        Rectangle rect_fondo = new Rectangle(0, 0, 842, 595); //Imatge de fons

                        // Coordinates are in points on the 842 by 595 landscape page. The body
                        // text starts at (40,100) and is 750 wide. The credits box sits at the
                        // lower right from (620,360), and the place-and-date line sits at the
                        // lower left from (40,440).
                        Rectangle rect_texto = new Rectangle(40, 100, 750, 595); //Pos 1
                        Rectangle rect_firma = new Rectangle(40, 440, 220, 200); //Pos 3
                        Rectangle rect_credits = new Rectangle(620, 360, 220, 200); //Pos 2


                        // Recogem el estado de la acreditacion para saber si se acreditado o no
                        CEstado_Acreditacion cEstado_Acreditacion = m_CAcreditacion.recoge_UltimoEstado();

                        // Only an accreditation that has at least one state gets a certificate.
                        // That state's reference is required further down, where an empty
                        // reference also returns the empty string.
                        if (cEstado_Acreditacion!=null) {

                            //Busquem plantilles per aquest acte----------------------------------------------------
                            string sPlantilla = "",sPlantillaEvento="",sPlantillaPortada="",sPerEvento="";
                            // The event is read again here to get its project key for the
                            // project-level template folder.
                            CEvento cEvento = ifaceFap.recoge_Evento_PorId(nIdEvento);
                            // The background is chosen in this order: the project folder, then the
                            // event folder, then the base folder. For example, with project 7 the
                            // first candidate is the base path plus
                            // "PROYECTO7\plantilla_acreditacion.jpg".
                            sPlantillaEvento = ifaceFap.m_sPathAcreditaciones_IUser + "EVENTO" + "" + nIdEvento + "\\plantilla_acreditacion.jpg";

                            // If the event is null the project candidate stays empty. File.Exists
                            // returns false for an empty path, so the lookup falls through to the
                            // event folder.
                            if (cEvento != null) {
                              sPlantillaPortada = ifaceFap.m_sPathAcreditaciones_IUser + "PROYECTO" + cEvento.m_nFk_Proyecto + "\\plantilla_acreditacion.jpg";
                            }

                            if (File.Exists(sPlantillaPortada))
                            {      // Miro si hi ha plantilla pel projecte
                              sPlantilla = sPlantillaPortada;
                            }
                            else if (File.Exists(sPlantillaEvento))
                            {// Miro si hi ha plantilla per l'event
                              sPlantilla = sPlantillaEvento;
                            }
                            else
                            {
                              sPlantilla = ifaceFap.m_sPathAcreditaciones_IUser + "\\plantilla_acreditacion.jpg";
                            }

                            // Backslashes become forward slashes before loading. The image is
                            // drawn over the whole page and disposed right away, because
                            // Image.FromFile keeps the file open until disposal.
                            Image image = Image.FromFile(sPlantilla.Replace('\\', '/'));
                            pdf.DrawImage(image, rect_fondo);
                            image.Dispose();




                            string path = "";
                            // The RTF body follows the same order: project, then event, then base
                            // folder. It reuses sPlantillaPortada for the project candidate.
                            sPerEvento = ifaceFap.m_sPathAcreditaciones_IUser+"EVENTO" + "" + nIdEvento + "\\texto_acreditacion_Actividad_Evento.rtf";
                            if (cEvento != null) {
                              sPlantillaPortada = ifaceFap.m_sPathAcreditaciones_IUser + "PROYECTO" + cEvento.m_nFk_Proyecto + "\\texto_acreditacion_Actividad_Evento.rtf";
                            }

                            if (File.Exists(sPlantillaPortada)){
                              path = sPlantillaPortada;
                            }
                            else if (File.Exists(sPerEvento))
                            {
                              path = sPerEvento;
                            }
                            else
                            {
                              path = ifaceFap.m_sPathAcreditaciones_IUser + "\\texto_acreditacion_Actividad_Evento.rtf";
                            }

                            //Busco els talls dimportancia per text
                            string path_creditos = ifaceFap.m_sPathAcreditaciones_IUser + "texto_creditos_acreditacion.rtf";

                            // The body text and the credits text are read whole. The credits file
                            // always comes from the base folder. A missing file throws, and the
                            // outer catch returns the exception message.
                            StreamReader sr = new StreamReader(path);
                            string textocertificado = sr.ReadToEnd();
                            sr.Close();

                            sr = new StreamReader(path_creditos);
                            string texto_creditos = sr.ReadToEnd();
                            sr.Close();

                            // True selects the attendee wording below, and false selects the
                            // teacher wording and the teacher credit formula.
                            bool bAsistentes = false;
                            // For attendees, the date row is loaded only when nFechaId is
                            // positive. Otherwise m_CFechaAct_Evento keeps its earlier value,
                            // which decides whether a date can be printed later.
                            if (sTipo == "Alumne")
                            {
                                bAsistentes = true;

                                if (nFechaId > 0)
                                {
                                    m_CFechaAct_Evento = m_CActividad.recoge_Fecha(nFechaId);
                                }
                            }

                            // For teachers, the teacher is found from the person, then the session
                            // id from the event, teacher and date, then the session row itself. A
                            // missing session row ends the call with the empty string. A missing
                            // teacher throws when its key is read, and the catch returns the
                            // message.
                            if (sTipo == "Docent")
                            {
                                bAsistentes = false;

                                m_CDocente = ifaceFap.recoge_Docente_PorIdPersona(m_CPersona.m_nPK_Persona);
                                int nDocenteFechaActEventoId = m_Cevento.recoge_Pk_Docente_FechaActividadEvento(m_Cevento.m_nPK_Evento, m_CDocente.m_nPK_Docente, nFechaId);
                                m_CDocente_FechaAct_Evento = m_Cevento.recoge_CDocente_FechaActividadEvento_PorId(nDocenteFechaActEventoId);

                                if (m_CDocente_FechaAct_Evento != null)
                                {
                                    // An hour count of exactly 1 gets the singular "hora". The
                                    // date row to print comes from the session's own date key, not
                                    // from nFechaId.
                                    if (m_CDocente_FechaAct_Evento.m_fHoras == 1)
                                    {
                                        textocertificado = textocertificado.Replace("<horesPersona>", m_CDocente_FechaAct_Evento.m_fHoras.ToString() + " hora");
                                    }
                                    else
                                    {
                                        textocertificado = textocertificado.Replace("<horesPesona>", m_CDocente_FechaAct_Evento.m_fHoras.ToString() + " hores");
                                    }

                                    m_CFechaAct_Evento = m_CActividad.recoge_Fecha(m_CDocente_FechaAct_Evento.m_nFK_Fecha_Actividad_Evento);
                                }
                                else
                                {
                                    return sUrlPDF;
                                }
                            }


                            // The course name has its curly apostrophe replaced by a straight one.
                            // The person's name is written as first name, first surname and second
                            // surname, each trimmed and uppercased.
                            textocertificado = textocertificado.Replace("<nombrecurso>", m_CCursoSyravan.m_sNombre_CursoSyravan.Trim().Replace("’", "'"));
                            textocertificado = textocertificado.Replace("<nombre>", m_CPersona.m_sNombre.Trim().ToUpper() + " " + m_CPersona.m_sApellido_1.Trim().ToUpper() + " " + m_CPersona.m_sApellido_2.Trim().ToUpper());


                            // Attendees get "participat". Their <alumneODocent> wording depends on
                            // whether their activity registration for nFechaId has a passed exam.
                            // If no registration is found, that tag is left as it is.
                            // <horesPersona> is blanked for attendees.
                            if (bAsistentes) {
                                textocertificado = textocertificado.Replace("<participat>", "participat");

                                // The event-level registration is searched with -1 and an empty
                                // string for the other criteria, matching on the person's key.
                                CInscripcion_Evento_Particular cInsc_Evento_Partc = m_Cevento.recoge_InscripcionParticular(-1, m_CPersona.m_nPK_Persona, "");
                                if (cInsc_Evento_Partc != null)
                                {
                                    CInscripcion_Actividad_Evento cInsc_Act_Evento = m_Cevento.recoge_InscripcionActividadEvento(cInsc_Evento_Partc.m_nPK_Inscripcion_Evento_Particular, nFechaId);
                                    if (cInsc_Act_Evento != null)
                                    {
                                        if (cInsc_Act_Evento.m_bExamenAprobado) {
                                            textocertificado = textocertificado.Replace("<alumneODocent>", "d'alumne amb aprofitament");
                                        } else {
                                            textocertificado = textocertificado.Replace("<alumneODocent>", "d'alumne");
                                        }
                                    }
                                }

                                textocertificado = textocertificado.Replace("<horesPersona>", "");

                            } else {
                                // The teacher wording is applied only when a teacher record was
                                // found. The hours inserted here use the session row loaded above.
                                if (m_CDocente != null) {
                                    textocertificado = textocertificado.Replace("<alumneODocent>", "de docent");
                                    textocertificado = textocertificado.Replace("<participat>", "impartit");
                                    textocertificado = textocertificado.Replace("<horesPersona>", m_CDocente_FechaAct_Evento.m_fHoras.ToString() + " hores");
                                }
                            }

                            // The venue text is "Aula Virtual" for online courses. Otherwise it is
                            // the event's free-text place, or else the linked venue's name. If
                            // none applies, <aula> stays in the text.
                            if (m_CCursoSyravan.m_sModalidad == "Online") {
                                textocertificado = textocertificado.Replace("<aula>", "Aula Virtual");
                            }else if (m_Cevento.m_sLugar_Realizacion.Trim() != "") {
                                textocertificado = textocertificado.Replace("<aula>", m_Cevento.m_sLugar_Realizacion.Trim());
                            } else {
                                CRecinto recinto = ifaceFap.recoge_Recinto(m_Cevento.m_nFK_Recinto);
                                if (recinto != null) {
                                    textocertificado = textocertificado.Replace("<aula>", recinto.m_sNombre.Trim());
                                }
                            }

                            // Holds the printed day text. It stays empty only if one of the
                            // branches below returns first.
                            string fecha = "";

                                    //-----------------------------------CURSOS ONLINE-------------------------------------
                            if (m_CCursoSyravan.m_sModalidad == "Online")
                            {
                                // Online courses print the event's span. Comparing the short date
                                // strings treats two times on the same calendar day as one day,
                                // giving "el" and one date instead of "del" and "al".
                                if (m_Cevento.m_dtFecha_Inicio.ToShortDateString() == m_Cevento.m_dtFecha_Fin.ToShortDateString())
                                {
                                    fecha = "el " + traduceFecha(m_Cevento.m_dtFecha_Inicio);
                                }
                                else
                                {
                                    fecha = "del " + traduceFecha(m_Cevento.m_dtFecha_Inicio) + " al " + traduceFecha(m_Cevento.m_dtFecha_Fin);
                                }
                            }
                            else if (m_CActividad.m_bExigida)
                            {
                                // Activities flagged as required also print the whole event's span
                                // rather than a single session date.
                                if (m_Cevento.m_dtFecha_Inicio.ToShortDateString() == m_Cevento.m_dtFecha_Fin.ToShortDateString())
                                {
                                    fecha = "el " + traduceFecha(m_Cevento.m_dtFecha_Inicio);
                                }
                                else
                                {
                                    fecha = "del " + traduceFecha(m_Cevento.m_dtFecha_Inicio) + " al " + traduceFecha(m_Cevento.m_dtFecha_Fin);
                                }

                            }
                            else if (m_CFechaAct_Evento != null)
                            {//-------------------------------CURSOS PRESENCIALES------------------------
                                // In-person activities print the dates of the chosen date row,
                                // using the same one-day versus range rule.
                                if (m_CFechaAct_Evento.m_dtInicio.ToShortDateString() == m_CFechaAct_Evento.m_dtFin.ToShortDateString())
                                {
                                    fecha = "el " + traduceFecha(m_CFechaAct_Evento.m_dtInicio);
                                }
                                else
                                {
                                    fecha = "del " + traduceFecha(m_CFechaAct_Evento.m_dtInicio) + " al " + traduceFecha(m_CFechaAct_Evento.m_dtFin);
                                }
                                //------------------------------Posem al dia si es un acte de matí o tarda-------------------------
                                if (((m_CFechaAct_Evento.m_dtInicio.Hour >= 15 || m_CFechaAct_Evento.m_dtFin.Hour <= 15) && (m_CFechaAct_Evento.m_dtInicio.Hour >= 9 || m_CFechaAct_Evento.m_dtFin.Hour>9)))
                                {
                                    // The enclosing test passes when the session starts at or
                                    // after 15, or ends by 15, and also starts at 9 or later or
                                    // ends after 9. A 9 to 14 session gets " (Matí)". A 16 to 19
                                    // session gets " (Tarda)". A 10 to 18 session fails the
                                    // enclosing test and gets no suffix.
                                    if (m_CFechaAct_Evento.m_dtInicio.Hour < 15 && m_CFechaAct_Evento.m_dtFin.Hour <= 15)
                                    {
                                        fecha += " (Matí)";
                                    }

                                    // Any session starting at 15 or later is treated as afternoon,
                                    // whatever its end hour.
                                    if (m_CFechaAct_Evento.m_dtInicio.Hour >= 15)
                                    {
                                        fecha += " (Tarda)";
                                    }
                                }
                            } else {
                                // With no online flag, no required flag and no date row, no day
                                // can be printed, so the method returns the empty string.
                                return sUrlPDF;
                            }

                            // The day text is inserted before the hours. The hours use the
                            // course's totals, not the person's own hours.
                            textocertificado = textocertificado.Replace("<dia>", fecha);
                            if (m_CCursoSyravan.m_sModalidad == "Online")
                            {
                                // Online courses add the tutored hours to the lecture hours. For
                                // example, 20 and 10 become "30 hores lectives".
                                textocertificado = textocertificado.Replace("<hores>", (m_CCursoSyravan.m_fHoras_CursoSyravan+ m_CCursoSyravan.m_fHoras_tutorizadas) + " hores lectives");
                            }
                            else if (m_CCursoSyravan != null)
                            {
                                // The float is compared through its string form, so only a value
                                // that prints as "1" gets the singular "hora lectiva".
                                if (m_CCursoSyravan.m_fHoras_CursoSyravan.ToString()=="1") {
                                    textocertificado = textocertificado.Replace("<hores>", m_CCursoSyravan.m_fHoras_CursoSyravan + " hora lectiva");
                                }
                                else
                                {
                                    textocertificado = textocertificado.Replace("<hores>", m_CCursoSyravan.m_fHoras_CursoSyravan + " hores lectives");
                                }
                            } else {
                                return sUrlPDF;
                            }

                            // A blank reference stops the call with the empty string. The
                            // template's <referencia> is filled only with a real value.
                            if (cEstado_Acreditacion.m_sReferencia.Trim() != "")
                            {
                                textocertificado = textocertificado.Replace("<referencia>", cEstado_Acreditacion.m_sReferencia.Trim());
                            } else {
                                return sUrlPDF;
                            }
                            //----------------------------------FI COS DEL CERTIFICAT-------------------------




                            //----------------------------dins del peu(strig abaix de la firma) trec l'entitat organitzadora-------
                            string Entidades_organizadoras = "";

                            // Builds the organiser phrase from the event's entities. Each name is
                            // followed by ", ". nCont counts every list entry, including null and
                            // non-organiser ones, so a prefix is added only when the first list
                            // entry itself contributes.
                            ArrayList arrEntAcred = ifaceFap.recogeTodas_EntidadesEvento(m_Cevento.m_nPK_Evento);
                            if (arrEntAcred != null && arrEntAcred.Count > 0) {
                                int nCont = 0;

                                foreach (CEntidad_Acreditacion cEntidad in arrEntAcred) {
                                    if (cEntidad != null) {
                                        if (cEntidad.m_bOrganizadora) {
                                            if (cEntidad.m_nFK_Grupo_Trabajo > 0) {
                                                CGrupoTrabajo cGrupoTrabajo = ifaceFap.recoge_GrupoTrabajo_PorId(cEntidad.m_nFK_Grupo_Trabajo);
                                                if (cGrupoTrabajo != null) {
                                                    // Group 38 is written with "per la " before its own
                                                    // name wherever it appears. Any other group gets
                                                    // "pel Grup de " only when it is the first list
                                                    // entry.
                                                    if (cGrupoTrabajo.m_nPK_Grupo_Trabajo != 38) {
                                                        if (nCont == 0) {
                                                            Entidades_organizadoras += "pel Grup de ";
                                                        }
                                                        Entidades_organizadoras += cGrupoTrabajo.m_sNombre.Trim() + ", ";
                                                    } else {
                                                        Entidades_organizadoras += "per la " + cGrupoTrabajo.m_sNombre.Trim() + ", ";
                                                    }
                                                }
                                            }

                                            // Client entities use the delegation name. The "per:
                                            // " prefix is added only for the first list entry.
                                            if (cEntidad.m_nFK_Cliente > 0) {
                                                CCliente cCliente = ifaceFap.recoge_Cliente_PorId(cEntidad.m_nFK_Cliente);
                                                if (cCliente != null) {
                                                    if (nCont == 0) {
                                                        Entidades_organizadoras += "per:  ";
                                                    }
                                                    Entidades_organizadoras += cCliente.m_sNombre_Delegacion.Trim() + ", ";
                                                }
                                            }
                                        }
                                    }
                                    nCont++;
                                }
                            }

                            // Drops the trailing ", " left by the loop. For example, "pel Grup de
                            // X, " becomes "pel Grup de X".
                            if (Entidades_organizadoras.Trim() != "") {
                                Entidades_organizadoras=Entidades_organizadoras.Substring(0,Entidades_organizadoras.Length-2);
                                // If the part from the first comma onward mentions one of the four
                                // society or foundation words, the last comma is replaced by " i
                                // per la", and any "per la " is turned into a space. For example,
                                // "pel Grup de X, Fundació Y" becomes "pel Grup de X i per la
                                // Fundació Y".
                                if (Entidades_organizadoras.Contains(",") && (Entidades_organizadoras.Substring(Entidades_organizadoras.IndexOf(",")).Contains("Sociedad") || Entidades_organizadoras.Substring(Entidades_organizadoras.IndexOf(",")).Contains("Societat") || Entidades_organizadoras.Substring(Entidades_organizadoras.IndexOf(",")).Contains("Fundació") || Entidades_organizadoras.Substring(Entidades_organizadoras.IndexOf(",")).Contains("Fundación")))
                                {
                                    Entidades_organizadoras = Entidades_organizadoras.Substring(0, Entidades_organizadoras.LastIndexOf(',')).Replace("per la ", " ") + " i per la" + Entidades_organizadoras.Substring(Entidades_organizadoras.LastIndexOf(',') + 1).Replace("per la ", " ");
                                }
                            } else {
                                // When no organiser entity produced text, a fixed default
                                // organiser phrase is used.
                                Entidades_organizadoras = "per la Associació Professional Exemple";
                            }

                            textocertificado = textocertificado.Replace("<organizadopor>", Entidades_organizadoras);

                            //--------------------------------Encaso de ser ponent posem els crèdits corresponents als ponents---
                            if (bAsistentes) {
                                // Attendees get the accreditation's full credit value.
                                texto_creditos = texto_creditos.Replace("<creditos>", m_CAcreditacion.m_fCreditos + " crèdits");
                            } else {
                                // Teachers get credits in proportion to their session hours, plus
                                // half as much again, rounded to one decimal. For example, 2
                                // credits over 10 course hours is 0.2 per hour. Three session
                                // hours give 0.6, and 0.6 × 50 / 100 + 0.6 gives 0.9.
                                CCurso_Syravan cCurso_Syravan = ifaceFap.recoge_CursoSyravan_PorId(m_CActividad.m_nFK_Curso_Syravan);
                                float fRatioHoraPonencia = m_CAcreditacion.m_fCreditos / cCurso_Syravan.m_fHoras_CursoSyravan ;
                                float fCreditosTotalPonente = fRatioHoraPonencia * m_CDocente_FechaAct_Evento.m_fHoras;
                                fCreditosTotalPonente=(float)Math.Round(fCreditosTotalPonente * 50 / 100 + fCreditosTotalPonente,1);
                                texto_creditos = texto_creditos.Replace("<creditos>", fCreditosTotalPonente + " crèdits");
                            }



                            // The issue date is the server's current date, with the month name
                            // taken from the facade.
                            string lugar_y_data_certificado = "Barcelona, a " + DateTime.Now.Day + " " + ifaceFap.traduce_Mes(DateTime.Now.Month,true) + " de " + DateTime.Now.Year;

                        

                            //Dibuixem les dades al pdf
                            pdf.DrawStringRtf(textocertificado, body, Brushes.Black, rect_texto);
                            // The credits text and the place-and-date line go into their own
                            // boxes, separate from the body text.
                            pdf.DrawStringRtf(texto_creditos, body, Brushes.Black, rect_credits);
                            pdf.DrawStringRtf(lugar_y_data_certificado, body, Brushes.Black, rect_firma);
                            // The PDF is written to the root folder of the running web
                            // application.
                            string sPathAplicacion = System.Web.HttpContext.Current.Request.PhysicalApplicationPath;
                            // The name joins the activity key, the current minute and second, and
                            // a 32-character random hex token. The token keeps two certificates
                            // produced in the same second for the same activity from overwriting
                            // each other.
                            String sFileName = "acreditacio_" + m_CActividad.m_nPK_Actividad_Evento.ToString() + "_" + DateTime.Now.Minute.ToString() + "_" + DateTime.Now.Second.ToString() + "_" + generaTokenAleatorio() + ".pdf";       //Nom fitxer PDF per passar a EnviarMail
                        

                            //Guardem el pdf al directori de l'aplicació
                            pdf.Save(sPathAplicacion + sFileName);

                            //Passem el nom en una variable per enviar per mail 
                            sUrl = "http://acreditacions.example/" + sFileName;
                        } else {
                            // Reached when the accreditation has no state.
                            return sUrlPDF;
                        }

                    } else {
                        // Reached when any of the five required records is missing.
                        return sUrlPDF;
                    }  

                    // A set URL is returned only if it contains the public base address. An empty
                    // URL becomes a Catalan message about a technical problem.
                    if (sUrl != "")
                    {
                        if (sUrl.Contains("http://acreditacions.example/") == true)
                        {
                            sUrlPDF = sUrl;
                        }
                        else
                        {
                            return sUrlPDF;
                        }
                    }
                    else
                    {
                        sUrlPDF = "Hi ha hagut un problema tècnic al generar l'acreditaciò. Contacta amb el departament d'informàtica de la SyraVan.";
                    } 
                    

                }
                catch (Exception ex)
                {
                    // Any exception becomes the returned text. Callers tell a URL apart from a
                    // message by checking for the base address.
                    sUrlPDF = ex.Message;
                }
                return sUrlPDF;
            }
            else
            {
                // Failed credentials return a fixed Catalan notice instead of an empty string.
                return "No s'ha pogut identificar l'usuari per aquest webservice.";
            }
        }

        /// <summary>
        /// Returns the URL of a portrait attendance certificate. Unlike get_Acreditacion, it needs
        /// no accreditation and has no credits box or reference, and it places the issue date
        /// inside the body text through &lt;lugaryfecha&gt;. Its return rules for missing data,
        /// exceptions and credentials are the same.
        /// </summary>
        [WebMethod]
        public String get_CertificadoAsistencia(int nIdEvento, int nIdActividad, int nIdPersona, int nFechaId, string sTipo, string nif, string user, string pw)
        {
            // Empty means no PDF was produced, as in the early returns below.
            String sUrlPDF = "";

            // Same exact comparison with the configured credentials as the other web methods.
            if (user == m_sSoapUsrName && pw == m_sSoapPassword)
            {
                try {
                    // The person is chosen as in get_Acreditacion: a positive id first, then the
                    // NIF without spaces or hyphens.
                    if (nIdPersona > 0) {
                        m_CPersona = ifaceFap.recoge_Persona_PorId(nIdPersona);
                    } else if (nif != "") {
                        m_CPersona = ifaceFap.recoge_Persona("", "", "", nif.Trim().Replace(" ", "").Replace("-", ""), "", -1);
                    }

                    m_Cevento = ifaceFap.recoge_Evento_PorId(nIdEvento);
                    if (m_Cevento != null) {
                        m_CActividad = m_Cevento.recoge_Actividad(nIdActividad);
                    }

                    // No accreditation is loaded here. The course is enough for this certificate.
                    if (m_CActividad != null) {
                        m_CCursoSyravan = ifaceFap.recoge_CursoSyravan_PorId(m_CActividad.m_nFK_Curso_Syravan);
                    }


                    string sUrl = "";

                    // Only four records are required, because this certificate has no
                    // accreditation data.
                    if (m_Cevento != null && m_CPersona != null && m_CActividad != null && m_CCursoSyravan != null) {
                        ///Encabezado del documento con metadatos
                        pdf.DocumentInfo.Title = "Certificat Assistència Activitats SyraVan";

                        Font body = new Font("Trebuchet MS", 10, FontStyle.Regular);

                        //Differents marges, punts referencia i tamany del text.
                        Rectangle rect_fondo = new Rectangle(0, 0, 595, 842); //Imatge de fons
                        // Coordinates are in points on the 595 by 842 portrait page. The body text
                        // is 480 wide from (40,100), and the signature box starts at (120,670).
                        Rectangle rect_texto = new Rectangle(40, 100, 480, 750); //Pos 1
                        Rectangle rect_firma = new Rectangle(120, 670, 220, 200); //Pos 3
                        // The shared document starts in landscape, so it is switched to portrait
                        // A4 to match these rectangles.
                        pdf.PaperKind = PaperKind.A4;

                        //Busquem plantilles per aquest acte----------------------------------------------------
                         string sPlantilla="",sPerEvento="";
                        CEvento cEvento = ifaceFap.recoge_Evento_PorId(nIdEvento);
                        // The template folder is keyed by the date id. For example, nFechaId 12
                        // gives the base path plus
                        // "_Asistencia_FeAcEv_12\plantilla_acreditacion_asistencia.jpg". If that
                        // file is missing, the base-folder file is used.
                        sPerEvento = ifaceFap.m_sPathAcreditaciones_IUser + "_Asistencia_FeAcEv_" + nFechaId + "\\plantilla_acreditacion_asistencia.jpg";
                        if (File.Exists(sPerEvento))
                        {
                              sPlantilla = sPerEvento;
                        }
                        else
                        {
                          sPlantilla = ifaceFap.m_sPathAcreditaciones_IUser + "\\plantilla_acreditacion_asistencia.jpg";
                        }

                        // The image is loaded, drawn over the whole page and disposed, which
                        // releases the file.
                        Image image = Image.FromFile(sPlantilla.Replace('\\', '/'));
                        pdf.DrawImage(image, rect_fondo);
                        image.Dispose();

                        string path = "";
                        // The RTF text uses the same per-date folder with a base-folder fallback.
                        sPerEvento = ifaceFap.m_sPathAcreditaciones_IUser + "_Asistencia_FeAcEv_" + nFechaId + "\\texto_acreditacion_asistencia.rtf";
                        if (File.Exists(sPerEvento))
                        {
                              path = sPerEvento;
                        }
                        else
                        {
                          path = ifaceFap.m_sPathAcreditaciones_IUser + "\\texto_acreditacion_asistencia.rtf";
                        }
                        

                        // A missing RTF file throws, and the outer catch returns the message.
                        StreamReader sr = new StreamReader(path);
                        string textocertificado = sr.ReadToEnd();
                        sr.Close();

                       
                        // Sets up attendee or teacher handling the same way as get_Acreditacion.
                        bool bAsistentes = false;
                        if (sTipo == "Alumne")
                        {
                            bAsistentes = true;

                            if (nFechaId > 0)
                            {
                                m_CFechaAct_Evento = m_CActividad.recoge_Fecha(nFechaId);
                            }
                        }
                        // The teacher path needs a session row for this teacher and date. Without
                        // one, the call returns the empty string.
                        if (sTipo == "Docent")
                        {
                            bAsistentes = false;

                            m_CDocente = ifaceFap.recoge_Docente_PorIdPersona(m_CPersona.m_nPK_Persona);
                            int nDocenteFechaActEventoId = m_Cevento.recoge_Pk_Docente_FechaActividadEvento(m_Cevento.m_nPK_Evento, m_CDocente.m_nPK_Docente, nFechaId);
                            m_CDocente_FechaAct_Evento = m_Cevento.recoge_CDocente_FechaActividadEvento_PorId(nDocenteFechaActEventoId);

                            if (m_CDocente_FechaAct_Evento != null)
                            {
                                if (m_CDocente_FechaAct_Evento.m_fHoras == 1)
                                {
                                    textocertificado = textocertificado.Replace("<horesPersona>", m_CDocente_FechaAct_Evento.m_fHoras.ToString() + " hora");
                                }
                                else
                                {
                                    textocertificado = textocertificado.Replace("<horesPesona>", m_CDocente_FechaAct_Evento.m_fHoras.ToString() + " hores");
                                }

                                m_CFechaAct_Evento = m_CActividad.recoge_Fecha(m_CDocente_FechaAct_Evento.m_nFK_Fecha_Actividad_Evento);
                            }
                            else
                            {
                                return sUrlPDF;
                            }
                        }
                        // Course name and uppercased full name are filled as in the accreditation
                        // certificate.
                        textocertificado = textocertificado.Replace("<nombrecurso>", m_CCursoSyravan.m_sNombre_CursoSyravan.Trim().Replace("’", "'"));
                        textocertificado = textocertificado.Replace("<nombre>", m_CPersona.m_sNombre.Trim().ToUpper() + " " + m_CPersona.m_sApellido_1.Trim().ToUpper() + " " + m_CPersona.m_sApellido_2.Trim().ToUpper());


                        // Attendees' role wording depends on a passed exam in their registration
                        // for nFechaId. The personal hours tag is blanked.
                        if (bAsistentes)
                        {
                            textocertificado = textocertificado.Replace("<participat>", "participat");

                            CInscripcion_Evento_Particular cInsc_Evento_Partc = m_Cevento.recoge_InscripcionParticular(-1, m_CPersona.m_nPK_Persona, "");
                            if (cInsc_Evento_Partc != null)
                            {
                                CInscripcion_Actividad_Evento cInsc_Act_Evento = m_Cevento.recoge_InscripcionActividadEvento(cInsc_Evento_Partc.m_nPK_Inscripcion_Evento_Particular, nFechaId);
                                if (cInsc_Act_Evento != null)
                                {
                                    if (cInsc_Act_Evento.m_bExamenAprobado)
                                    {
                                        textocertificado = textocertificado.Replace("<alumneODocent>", "d'alumne amb aprofitament");
                                    }
                                    else
                                    {
                                        textocertificado = textocertificado.Replace("<alumneODocent>", "d'alumne");
                                    }
                                }
                            }

                            textocertificado = textocertificado.Replace("<horesPersona>", "");

                        }
                        else
                        {
                            // Teachers get their session hours and the teacher wording.
                            if (m_CDocente != null)
                            {
                                textocertificado = textocertificado.Replace("<alumneODocent>", "de docent");
                                textocertificado = textocertificado.Replace("<participat>", "impartit");
                                textocertificado = textocertificado.Replace("<horesPersona>", m_CDocente_FechaAct_Evento.m_fHoras.ToString() + " hores");
                            }
                        }

                        // The venue is chosen in order: online, then event place text, then linked
                        // venue name.
                        if (m_CCursoSyravan.m_sModalidad == "Online")
                        {
                            textocertificado = textocertificado.Replace("<aula>", "Aula Virtual");
                        }
                        else if (m_Cevento.m_sLugar_Realizacion.Trim() != "")
                        {
                            textocertificado = textocertificado.Replace("<aula>", m_Cevento.m_sLugar_Realizacion.Trim());
                        }
                        else
                        {
                            CRecinto recinto = ifaceFap.recoge_Recinto(m_Cevento.m_nFK_Recinto);
                            if (recinto != null)
                            {
                                textocertificado = textocertificado.Replace("<aula>", recinto.m_sNombre.Trim());
                            }
                        }

                        // Day text follows the same online, required and date-row rules as the
                        // accreditation certificate.
                        string fecha = "";

                        //-----------------------------------CURSOS ONLINE-------------------------------------
                        if (m_CCursoSyravan.m_sModalidad == "Online")
                        {
                            if (m_Cevento.m_dtFecha_Inicio.ToShortDateString() == m_Cevento.m_dtFecha_Fin.ToShortDateString())
                            {
                                fecha = "el " + traduceFecha(m_Cevento.m_dtFecha_Inicio);
                            }
                            else
                            {
                                fecha = "del " + traduceFecha(m_Cevento.m_dtFecha_Inicio) + " al " + traduceFecha(m_Cevento.m_dtFecha_Fin);
                            }
                        }
                        else if (m_CActividad.m_bExigida)
                        {
                            // Required activities print the event's whole span.
                            if (m_Cevento.m_dtFecha_Inicio.ToShortDateString() == m_Cevento.m_dtFecha_Fin.ToShortDateString())
                            {
                                fecha = "el " + traduceFecha(m_Cevento.m_dtFecha_Inicio);
                            }
                            else
                            {
                                fecha = "del " + traduceFecha(m_Cevento.m_dtFecha_Inicio) + " al " + traduceFecha(m_Cevento.m_dtFecha_Fin);
                            }

                        }
                        else if (m_CFechaAct_Evento != null)
                        {//-------------------------------CURSOS PRESENCIALES------------------------
                            // In-person dates come from the chosen date row.
                            if (m_CFechaAct_Evento.m_dtInicio.ToShortDateString() == m_CFechaAct_Evento.m_dtFin.ToShortDateString())
                            {
                                fecha = "el " + traduceFecha(m_CFechaAct_Evento.m_dtInicio);
                            }
                            else
                            {
                                fecha = "del " + traduceFecha(m_CFechaAct_Evento.m_dtInicio) + " al " + traduceFecha(m_CFechaAct_Evento.m_dtFin);
                            }
                            //------------------------------Posem al dia si es un acte de matí o tarda-------------------------
                            if (((m_CFechaAct_Evento.m_dtInicio.Hour >= 15 || m_CFechaAct_Evento.m_dtFin.Hour <= 15) && (m_CFechaAct_Evento.m_dtInicio.Hour >= 9 || m_CFechaAct_Evento.m_dtFin.Hour > 9)))
                            {
                                // The suffix rules match the accreditation certificate. For
                                // example, 9 to 14 gives Matí and 16 to 19 gives Tarda.
                                if (m_CFechaAct_Evento.m_dtInicio.Hour < 15 && m_CFechaAct_Evento.m_dtFin.Hour <= 15)
                                {
                                    fecha += " (Matí)";
                                }

                                if (m_CFechaAct_Evento.m_dtInicio.Hour >= 15)
                                {
                                    fecha += " (Tarda)";
                                }
                            }
                        }
                        else
                        {
                            // No date source was available, so the call returns the empty string.
                            return sUrlPDF;
                        }

                        textocertificado = textocertificado.Replace("<dia>", fecha);
                        // Strips the template's own "hores lectives" and "hora lectiva" wording,
                        // so the unit comes only from the value inserted for <hores>.
                        textocertificado = textocertificado.Replace("hores lectives", "").Replace("hora lectiva", "");

                        // The hours come from the course keyed on the event, not on the activity,
                        // while the online check still uses the activity's course. If the event's
                        // course is missing, the call returns the empty string.
                        CCurso_Syravan Ccurso = ifaceFap.recoge_CursoSyravan_PorId(m_Cevento.m_nFk_Curso_Syravan);
                        if ((m_CCursoSyravan.m_sModalidad == "Online") && Ccurso != null)
                        {
                            // Online hours are lecture plus tutored hours, for example 20 and 10
                            // give 30.
                            textocertificado = textocertificado.Replace("<hores>", (Ccurso.m_fHoras_CursoSyravan+Ccurso.m_fHoras_tutorizadas) + " hores lectives");
                        }
                        else if (Ccurso != null)
                        {
                            // The singular unit is used only when the hours print as "1".
                            if (Ccurso.m_fHoras_CursoSyravan.ToString() == "1")
                            {
                                textocertificado = textocertificado.Replace("<hores>", Ccurso.m_fHoras_CursoSyravan + " hora lectiva");
                            }
                            else
                            {
                                textocertificado = textocertificado.Replace("<hores>", Ccurso.m_fHoras_CursoSyravan + " hores lectives");
                            }
                        }
                        else
                        {
                            return sUrlPDF;
                        }

                        //----------------------------dins del peu(strig abaix de la firma) trec l'entitat organitzadora-------
                        string Entidades_organizadoras = "";

                        // The organiser phrase is built with the same prefix, trimming, joining
                        // and default rules as in get_Acreditacion.
                        ArrayList arrEntAcred = ifaceFap.recogeTodas_EntidadesEvento(m_Cevento.m_nPK_Evento);
                        if (arrEntAcred != null && arrEntAcred.Count > 0)
                        {
                            int nCont = 0;

                            foreach (CEntidad_Acreditacion cEntidad in arrEntAcred)
                            {
                                if (cEntidad != null)
                                {
                                    if (cEntidad.m_bOrganizadora)
                                    {
                                        if (cEntidad.m_nFK_Grupo_Trabajo > 0)
                                        {
                                            CGrupoTrabajo cGrupoTrabajo = ifaceFap.recoge_GrupoTrabajo_PorId(cEntidad.m_nFK_Grupo_Trabajo);
                                            if (cGrupoTrabajo != null)
                                            {
                                                if (cGrupoTrabajo.m_nPK_Grupo_Trabajo != 38)
                                                {
                                                    if (nCont == 0)
                                                    {
                                                        Entidades_organizadoras += "pel Grup de ";
                                                    }
                                                    Entidades_organizadoras += cGrupoTrabajo.m_sNombre.Trim() + ", ";
                                                }
                                                else
                                                {
                                                    Entidades_organizadoras += "per la " + cGrupoTrabajo.m_sNombre.Trim() + ", ";
                                                }
                                            }
                                        }

                                        if (cEntidad.m_nFK_Cliente > 0)
                                        {
                                            CCliente cCliente = ifaceFap.recoge_Cliente_PorId(cEntidad.m_nFK_Cliente);
                                            if (cCliente != null)
                                            {
                                                if (nCont == 0)
                                                {
                                                    Entidades_organizadoras += "per:  ";
                                                }
                                                Entidades_organizadoras += cCliente.m_sNombre_Delegacion.Trim() + ", ";
                                            }
                                        }
                                    }
                                }
                                nCont++;
                            }
                        }

                        if (Entidades_organizadoras.Trim() != "")
                        {
                            // Removes the final ", " before the conjunction check.
                            Entidades_organizadoras = Entidades_organizadoras.Substring(0, Entidades_organizadoras.Length - 2);
                            if (Entidades_organizadoras.Contains(",") && (Entidades_organizadoras.Substring(Entidades_organizadoras.IndexOf(",")).Contains("Sociedad") || Entidades_organizadoras.Substring(Entidades_organizadoras.IndexOf(",")).Contains("Societat") || Entidades_organizadoras.Substring(Entidades_organizadoras.IndexOf(",")).Contains("Fundació") || Entidades_organizadoras.Substring(Entidades_organizadoras.IndexOf(",")).Contains("Fundación")))
                            {
                                Entidades_organizadoras = Entidades_organizadoras.Substring(0, Entidades_organizadoras.LastIndexOf(',')).Replace("per la ", " ") + " i per la" + Entidades_organizadoras.Substring(Entidades_organizadoras.LastIndexOf(',') + 1).Replace("per la ", " ");
                            }
                        }
                        else
                        {
                            // Fixed default organiser phrase when nothing was collected.
                            Entidades_organizadoras = "per la Associació Professional Exemple";
                        }

                        textocertificado = textocertificado.Replace("<organizadopor>", Entidades_organizadoras);
                        // The issue date uses today's day, month name and year, and is inserted
                        // into the body text instead of a separate box.
                        string lugar_y_data_certificado = "Barcelona, a " + DateTime.Now.Day + " " + ifaceFap.traduce_Mes(DateTime.Now.Month, true) + " de " + DateTime.Now.Year;
                        textocertificado = textocertificado.Replace("<lugaryfecha>", lugar_y_data_certificado);
                        // The whole certificate body is drawn in one rectangle.
                        pdf.DrawStringRtf(textocertificado, body, Brushes.Black, rect_texto);


                        //Guardem el pdf al directori de l'aplicació i sabem el nom 
                        string sPathAplicacion = System.Web.HttpContext.Current.Request.PhysicalApplicationPath;
                        // Same naming scheme as get_Acreditacion, with the random token keeping
                        // names distinct within one second.
                        String sFileName = "acreditacio_" + m_CActividad.m_nPK_Actividad_Evento.ToString() + "_" + DateTime.Now.Minute.ToString() + "_" + DateTime.Now.Second.ToString() + "_" + generaTokenAleatorio() + ".pdf";       //Nom fitxer PDF per passar a EnviarMail
                    
                        //Passem el nom en una variable per enviar per mail 
                        pdf.Save(sPathAplicacion + sFileName);
                        // The public URL is the fixed base address plus the file name saved at the
                        // application root.
                        sUrl = "http://acreditacions.example/" + sFileName;

                    }
                    else{
                        return sUrlPDF;
                    }   


                    // Unlike get_Acreditacion, any non-empty URL is returned without checking its
                    // prefix.
                    if (sUrl != "")
                    {
                        sUrlPDF = sUrl;
                    }
                    else
                    {
                        sUrlPDF ="Hi ha hagut un problema tècnic al generar l'acreditaciò. Contacta amb el departament d'informàtica de la SyraVan.";
                    } 
                    

                }
                catch (Exception ex)
                {
                    // Exception text is returned in place of a URL.
                    sUrlPDF = ex.Message;
                }

                return sUrlPDF;
            }
            else
            {
                // Fixed Catalan notice for failed credentials.
                return "No s'ha pogut identificar l'usuari per aquest webservice.";
            }

        }

        /// <summary>
        /// Row returned by get_Formacion and get_Docencia. Public fields serialise as XML elements.
        /// Both credit fields receive the same accreditation credits in the shown methods.
        /// </summary>
        public class WS_Formacion
        {
            public int idEvento;
            public int idActividad;
            public DateTime fechaInicio;
            public DateTime fechaFin;
            public float horasPresenciales;
            public float horasTutorizadas;
            public float creditosPresenciales;
            public float creditosDistancia;
            
            public string nif="";
            public string nombre = "";
            public string apellido1 = "";
            public string apellido2 = "";
            public string nombreCurso = "";
            /// <summary>
            /// Default organiser name, never overwritten by the listing methods.
            /// </summary>
            public string organizador="SyraVan";
            /// <summary>
            /// Stays "Presencial" when get_Formacion finds no course for the activity.
            /// </summary>
            public string modalidad="Presencial";
            public string refAcreditacio = "";
            

        }

        /// <summary>
        /// Row shape with event id, dates, hours, credits, organiser, place and modality. The
        /// string fields have fixed defaults.
        /// </summary>
        public class WS_Actividades
        {
            public int idEvento;
            public DateTime fechaInicio;
            public DateTime fechaFin;
            public float horas;
            public float creditos;

            public string nombreCurso = "";
            public string organizador = "SyraVan";
            public string lugarRealizacion = "SyraVan";
            public string modalidad = "Presencial";
        }

        /// <summary>
        /// Web Method que retorna el llistat de FORMACIÓ d'un usuari donat per paràmetre el seu NIF
        /// </summary>
        [WebMethod]
        [XmlInclude(typeof(WS_Formacion))]
        [XmlInclude(typeof(ArrayList))]
        public ArrayList get_Formacion(string nif, string fecha, string user, string pw)
        {
            // Returns null for wrong credentials, an empty NIF or any exception. It returns an
            // empty list when nothing qualifies. A NIF that matches no person makes the later key
            // access throw, which also yields null.
            if (user == m_sSoapUsrName && pw == m_sSoapPassword)
            {
                try
                {
                    ArrayList arrRes = new ArrayList();

                    if (nif != "")
                    {
                        // The NIF is normalised by removing spaces and hyphens before the person
                        // search.
                        m_CPersona = ifaceFap.recoge_Persona("", "", "", nif.Trim().Replace(" ", "").Replace("-", ""), "", -1);
                    }
                    else
                    {
                        return null;
                    }

                    // A fresh CEvento serves only as the query helper for registrations,
                    // activities and activity registrations.
                    CEvento varCEvento = new CEvento();
                    // Returns every event registration of the person, one entry per registered
                    // event.
                    ArrayList arrInscrpFBD = varCEvento.recogeTodas_Inscripciones(m_CPersona.m_nPK_Persona);
                    if (arrInscrpFBD != null)
                    {
                        foreach (CInscripcion_Evento_Particular cInc_evtPartc in arrInscrpFBD)
                        {
                            CEvento cEvento = ifaceFap.recoge_Evento_PorId(cInc_evtPartc.m_nFK_Evento);

                            // Keeps finished events only, and only when the person's residence
                            // date is more than four years before the event's start. For example,
                            // an event starting on a given day of year Y needs a residence date
                            // before that day of year Y-4.
                            if (cEvento != null && cEvento.m_bFinalizado && cInc_evtPartc != null && (m_CPersona.m_dFechaResidencia < cEvento.m_dtFecha_Inicio.AddYears(-4) || m_CPersona.m_dFechaResidencia.ToShortDateString() == "01/01/0001 0:00:00"))
                            {
                                // Loads the event's activities, with true passed as the second
                                // argument.
                                ArrayList arrActFBD = new ArrayList(varCEvento.recogeTodas_Actividades(cInc_evtPartc.m_nFK_Evento, true));
                                if (arrActFBD != null)
                                {
                                    foreach (CActividad_Evento cActEvento in arrActFBD)
                                    {
                                            // The registered date ids of this registration are
                                            // fetched again for each activity.
                                            ArrayList arrFecAct_InsAct = new ArrayList(varCEvento.recogeTodas_ActividadesInscritas(cInc_evtPartc.m_nPK_Inscripcion_Evento_Particular, -1));

                                            if (arrFecAct_InsAct != null)
                                            {
                                                foreach (int nFechaActEviInsId in arrFecAct_InsAct)
                                                {
                                                    // Each registered date id is looked up within the
                                                    // current activity. The key check below keeps only
                                                    // dates that belong to it.
                                                    CFecha_Actividad_Evento cFecAc_Ev = cActEvento.recoge_Fecha(nFechaActEviInsId);
                            

                                                    if (cFecAc_Ev != null)
                                                    {
                                                        CInscripcion_Actividad_Evento cInsc_Act_Ev = varCEvento.recoge_InscripcionActividadEvento(cInc_evtPartc.m_nPK_Inscripcion_Evento_Particular, nFechaActEviInsId);

                                                        // A row is produced only when the person is marked
                                                        // as attended for that date, and the date belongs to
                                                        // the current activity.
                                                        if (cInsc_Act_Ev != null && cInsc_Act_Ev.m_Asistido && cFecAc_Ev.m_nFK_Actividad_Evento == cActEvento.m_nPK_Actividad_Evento && cInsc_Act_Ev != null && cFecAc_Ev != null)
                                                        {
                                                            CCurso_Syravan cCurso_Syravan = ifaceFap.recoge_CursoSyravan_PorId(cActEvento.m_nFK_Curso_Syravan);
                                                            // The accreditation is keyed by the activity's
                                                            // course. Only a latest state of exactly
                                                            // "ACREDITADO" after trimming produces a row.
                                                            CAcreditacion cAcred = ifaceFap.recoge_AcreditacionPorIdCurso(cActEvento.m_nFK_Curso_Syravan);

                                                                if (cAcred != null)
                                                                {
                                                                    CEstado_Acreditacion cEstadoAcred = cAcred.recoge_UltimoEstado();

                                                                    if (cEstadoAcred != null && cEstadoAcred.m_sEstado.Trim() == "ACREDITADO")
                                                                    {
                                                                        WS_Formacion wsFormacion = new WS_Formacion();

                                                                        // Course name, hours and modality come from the
                                                                        // course when it exists. Otherwise only the event
                                                                        // name is used and the default modality stays.
                                                                        if (cCurso_Syravan != null)
                                                                        {
                                                                            wsFormacion.nombreCurso = cCurso_Syravan.m_sNombre_CursoSyravan.Trim();
                                                                            wsFormacion.horasPresenciales = cCurso_Syravan.m_fHoras_CursoSyravan;
                                                                            wsFormacion.horasTutorizadas = cCurso_Syravan.m_fHoras_tutorizadas;
                                                                            wsFormacion.modalidad = cCurso_Syravan.m_sModalidad.Trim();
                                                                        }
                                                                        else
                                                                        {
                                                                            wsFormacion.nombreCurso = cEvento.m_sNombre.Trim();
                                                                        }
                                                                        // Both credit fields carry the same accreditation
                                                                        // credits.
                                                                        wsFormacion.creditosDistancia = cAcred.m_fCreditos;
                                                                        wsFormacion.creditosPresenciales = cAcred.m_fCreditos;

                                                                        wsFormacion.idEvento = cEvento.m_nPK_Evento;
                                                                        wsFormacion.idActividad = cActEvento.m_nPK_Actividad_Evento;
                                                                        wsFormacion.nif = m_CPersona.m_sNif.Trim();
                                                                        wsFormacion.nombre = m_CPersona.m_sNombre.Trim();
                                                                        wsFormacion.apellido1 = m_CPersona.m_sApellido_1.Trim();
                                                                        wsFormacion.apellido2 = m_CPersona.m_sApellido_2.Trim();
                                                                        // The dates are the whole event's span, not the
                                                                        // attended session's dates. The reference is stored
                                                                        // untrimmed.
                                                                        wsFormacion.fechaInicio = cEvento.m_dtFecha_Inicio;
                                                                        wsFormacion.fechaFin = cEvento.m_dtFecha_Fin;
                                                                        wsFormacion.refAcreditacio = cEstadoAcred.m_sReferencia;

                                                                        arrRes.Add(wsFormacion);

                                                                    }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                    }
                                }
                            }
                        }
                    }

                    // One row is added per attended, accredited date, so several attended dates in
                    // one activity give several rows.
                    return arrRes;
                }
                catch (Exception)
                {
                    // Any failure during the walk returns null instead of a partial list.
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Web Method que retorna el llistat de DOCÈNCIA d'un usuari donat per paràmetre el seu NIF
        /// </summary>
        [WebMethod]
        [XmlInclude(typeof(WS_Formacion))]
        [XmlInclude(typeof(ArrayList))]
        public ArrayList get_Docencia(string nif, string fecha, string user, string pw)
        {
            // Returns the person's accredited teaching sessions as WS_Formacion rows. The null and
            // empty-list rules match get_Formacion.
            if (user == m_sSoapUsrName && pw == m_sSoapPassword)
            {
                try
                {
                    ArrayList arrRes = new ArrayList();

                    if (nif != "")
                    {
                        // The NIF is normalised the same way, with spaces and hyphens removed.
                        m_CPersona = ifaceFap.recoge_Persona("", "", "", nif.Trim().Replace(" ", "").Replace("-", ""), "", -1);
                    }
                    else
                    {
                        return null;
                    }


                    // A fresh event object is used only to query all teaching sessions of the
                    // person's key. The other arguments are empty strings and false flags.
                    m_Cevento = new CEvento();
                    ArrayList arrDocActEv = m_Cevento.recogeTodas_SesionesDocencia("", "", false, false, m_CPersona.m_nPK_Persona);

                    if (arrDocActEv != null)
                    {
                        foreach (CDocente_FechaActividadEvento cDocAcEv in arrDocActEv)
                        {
                            // The date row is fetched through a new empty activity object. The
                            // real activity is then resolved from the date's activity key.
                            m_CActividad = new CActividad_Evento();
                            m_CFechaAct_Evento = m_CActividad.recoge_Fecha(cDocAcEv.m_nFK_Fecha_Actividad_Evento);
                            m_CCursoSyravan = new CCurso_Syravan();

                            if (m_CFechaAct_Evento != null)
                            {
                                m_CActividad = new CEvento().recoge_Actividad(m_CFechaAct_Evento.m_nFK_Actividad_Evento);
                            }
                            if (m_CActividad != null)
                            {
                                // The course and the event both come from the resolved activity,
                                // replacing the member fields for this iteration.
                                m_CCursoSyravan = ifaceFap.recoge_CursoSyravan_PorId(m_CActividad.m_nFK_Curso_Syravan);
                                m_Cevento = ifaceFap.recoge_Evento_PorId(m_CActividad.m_nFK_Evento);
                            }

                                // A row is produced only for finished events that ended before
                                // now, with a course and activity present, and with positive
                                // session hours.
                                if (m_Cevento != null && m_CActividad != null && m_CCursoSyravan != null && m_Cevento.m_dtFecha_Fin < DateTime.Now && m_Cevento.m_bFinalizado && cDocAcEv.m_fHoras > 0)
                                {
                                    CAcreditacion cAcredEvCDoc = ifaceFap.recoge_AcreditacionPorIdCurso(m_CActividad.m_nFK_Curso_Syravan);
                                    if (cAcredEvCDoc != null)
                                    {
                                        // As in get_Formacion, only a latest accreditation state
                                        // of "ACREDITADO" counts.
                                        CEstado_Acreditacion cEstadoAcred = cAcredEvCDoc.recoge_UltimoEstado();

                                        if (cEstadoAcred != null && cEstadoAcred.m_sEstado.Trim() == "ACREDITADO")
                                        {
                                            // The row uses the course's total hours and the
                                            // accreditation credits, not the teacher's session
                                            // hours.
                                            WS_Formacion wsFormacion = new WS_Formacion();

                                            if (m_CCursoSyravan != null)
                                            {
                                                wsFormacion.nombreCurso = m_CCursoSyravan.m_sNombre_CursoSyravan.Trim();
                                            }
                                            else
                                            {
                                                wsFormacion.nombreCurso = m_Cevento.m_sNombre.Trim();
                                            }
                                            wsFormacion.horasPresenciales = m_CCursoSyravan.m_fHoras_CursoSyravan;
                                            wsFormacion.horasTutorizadas = m_CCursoSyravan.m_fHoras_tutorizadas;
                                            wsFormacion.creditosDistancia = cAcredEvCDoc.m_fCreditos;
                                            wsFormacion.creditosPresenciales = cAcredEvCDoc.m_fCreditos;

                                            // The ids and dates describe the event and activity of
                                            // the session, and the dates are the event's full
                                            // span.
                                            wsFormacion.idEvento = m_Cevento.m_nPK_Evento;
                                            wsFormacion.idActividad = m_CActividad.m_nPK_Actividad_Evento;
                                            wsFormacion.nif = m_CPersona.m_sNif.Trim();
                                            wsFormacion.nombre = m_CPersona.m_sNombre.Trim();
                                            wsFormacion.apellido1 = m_CPersona.m_sApellido_1.Trim();
                                            wsFormacion.apellido2 = m_CPersona.m_sApellido_2.Trim();
                                            wsFormacion.fechaInicio = m_Cevento.m_dtFecha_Inicio;
                                            wsFormacion.fechaFin = m_Cevento.m_dtFecha_Fin;
                                            wsFormacion.modalidad = m_CCursoSyravan.m_sModalidad.Trim();
                                            wsFormacion.refAcreditacio = cEstadoAcred.m_sReferencia;

                                            // One row per qualifying session, so several sessions
                                            // of one activity give several rows.
                                            arrRes.Add(wsFormacion);
                                        }
                                    }
                                }
                        }
                    }
                    return arrRes;
                }
                catch (Exception)
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
        #endregion



        #region Funciones

        /// <summary>
        /// Funcio que retorna un objeto evento desde la bbdd
        /// </summary>
        /// <returns>el objeto evento solicita o null</returns>
        [WebMethod]
        [XmlInclude(typeof(WS_Formacion))]
        [XmlInclude(typeof(ArrayList))]
        public CEvento recoge_Evento_PorId(int nEventoId, string user, string pw)
        {
            // Returns null when the credentials do not match, when the facade cannot connect, when
            // no row matches, or after an exception, which is first logged through guardarError.
            try
            {
                if (user != m_sSoapUsrName || pw != m_sSoapPassword || !ifaceFap.Connect())
                {
                    return null;
                }

                //Recuperem el evento
                string sqlQuery = "SELECT * FROM Evento Where PK_Evento=@PK_Evento";

                // The event key is bound as a SQL parameter, not pasted into the query text.
                SqlCommand sqlCommand = new SqlCommand(sqlQuery, ifaceFap.m_sqlConn);
                sqlCommand.Parameters.AddWithValue("@PK_Evento", nEventoId);
                SqlDataReader sqlReader = sqlCommand.ExecuteReader();

                // With no matching row, the reader is closed and the connection released before
                // returning null.
                if (!sqlReader.Read())
                {
                    sqlReader.Close();
                    ifaceFap.DisConnect();
                    return null;
                }

                // The facade maps the current reader row to a CEvento. The reader is then closed
                // and the connection released.
                CEvento cEvento = ifaceFap.getObj_Evento(ref sqlReader);
                sqlReader.Close();
                ifaceFap.DisConnect();
                return cEvento;
            }
            catch (Exception ex)
            {
                // The connection is released before logging, so a failed query does not leave it
                // open.
                ifaceFap.DisConnect();
                ifaceFap.guardarError(ex);
                return null;
            }

        }
#endregion

        /// <summary>
        /// Retorna una cadena hexadecimal aleatòria per al nom dels fitxers PDF
        /// </summary>
        private static string generaTokenAleatorio()
        {
            // Sixteen random bytes become a 32-character lowercase hex token. BitConverter gives
            // "0A-FF-..." with hyphens, which are removed and lowercased. For example, bytes 0x0A
            // and 0xFF give "0aff".
            byte[] bytes = new byte[16];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }
            return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
        }

        /// <summary>
        /// Funció que crea one un string amb el format: 7 de novembre de 2011
        /// </summary>
        /// <param name="fecha">DateTime amb la data a traduir</param>
        /// <returns>String amb la data traduïda</returns>
        private string traduceFecha(DateTime fecha)
        {
            // Builds "day month de year". The day comes from an int, so it is not zero-padded. The
            // month name comes from the facade with true as its second argument.
            int nMes, nAño;

            string sDia;
            string sRes;

            try
            {
                nMes = -1;
                nAño = -1;
                sDia = "";

                // Appending the int to the empty string gives the plain day number, for example 7
                // rather than 07.
                sDia += fecha.Day;
                nMes = fecha.Month;
                nAño = fecha.Year;

                sRes = sDia + " " + ifaceFap.traduce_Mes(nMes,true) + " de " + nAño;

            }
            catch (Exception)
            {
                // Any exception, for example from the month lookup, yields an empty string,
                // leaving the date part of the certificate blank.
                sRes = "";
            }

            return sRes;
        }
    }
}
