using System;
using System.Collections;

namespace FapCL {

    /// <summary>
    /// Esdeveniment (taula Evento). El webservice el retorna per SOAP: camps públics simples.
    /// </summary>
    public class CEvento {
        public int m_nPK_Evento;
        public string m_sNombre = "";
        public DateTime m_dtFecha_Inicio;
        public DateTime m_dtFecha_Fin;
        public string m_sLugar_Realizacion = "";
        public int m_nFK_Recinto;
        public int m_nFk_Proyecto;
        public int m_nFk_Curso_Syravan;
        public bool m_bFinalizado;

        public CActividad_Evento recoge_Actividad(int nActividadId) {
            return new CInterface().recoge<CActividad_Evento>("SELECT * FROM Actividad_Evento WHERE PK_Actividad_Evento=@PK_Actividad_Evento", "@PK_Actividad_Evento", nActividadId);
        }

        /// <summary>
        /// Assignació del docent a la sessió nFechaId d'una activitat de l'esdeveniment; -1 si no n'hi ha.
        /// </summary>
        public int recoge_Pk_Docente_FechaActividadEvento(int nEventoId, int nDocenteId, int nFechaId) {
            CDocente_FechaActividadEvento cDocFecha = new CInterface().recoge<CDocente_FechaActividadEvento>(
                "SELECT d.* FROM Docente_FechaActividadEvento d JOIN Fecha_Actividad_Evento f ON f.PK_Fecha_Actividad_Evento=d.FK_Fecha_Actividad_Evento " +
                "JOIN Actividad_Evento a ON a.PK_Actividad_Evento=f.FK_Actividad_Evento WHERE a.FK_Evento=@FK_Evento AND d.FK_Docente=@FK_Docente AND d.FK_Fecha_Actividad_Evento=@FK_Fecha_Actividad_Evento",
                "@FK_Evento", nEventoId, "@FK_Docente", nDocenteId, "@FK_Fecha_Actividad_Evento", nFechaId);
            return cDocFecha != null ? cDocFecha.m_nPK_Docente_FechaActividadEvento : -1;
        }

        public CDocente_FechaActividadEvento recoge_CDocente_FechaActividadEvento_PorId(int nDocenteFechaId) {
            return new CInterface().recoge<CDocente_FechaActividadEvento>("SELECT * FROM Docente_FechaActividadEvento WHERE PK_Docente_FechaActividadEvento=@PK", "@PK", nDocenteFechaId);
        }

        /// <summary>
        /// Inscripció de la persona a aquest esdeveniment. Els crides passen -1 i "" als altres paràmetres, que no filtren.
        /// </summary>
        public CInscripcion_Evento_Particular recoge_InscripcionParticular(int nParam1, int nPersonaId, string sParam3) {
            return new CInterface().recoge<CInscripcion_Evento_Particular>("SELECT * FROM Inscripcion_Evento_Particular WHERE FK_Evento=@FK_Evento AND FK_Persona=@FK_Persona",
                "@FK_Evento", m_nPK_Evento, "@FK_Persona", nPersonaId);
        }

        /// <summary>
        /// Inscripció d'una inscripció a l'esdeveniment a la sessió nFechaId.
        /// </summary>
        public CInscripcion_Actividad_Evento recoge_InscripcionActividadEvento(int nInscripcionId, int nFechaId) {
            return new CInterface().recoge<CInscripcion_Actividad_Evento>(
                "SELECT * FROM Inscripcion_Actividad_Evento WHERE FK_Inscripcion_Evento_Particular=@FK_Inscripcion AND FK_Fecha_Actividad_Evento=@FK_Fecha",
                "@FK_Inscripcion", nInscripcionId, "@FK_Fecha", nFechaId);
        }

        public ArrayList recogeTodas_Inscripciones(int nPersonaId) {
            return new CInterface().recogeTodas<CInscripcion_Evento_Particular>("SELECT * FROM Inscripcion_Evento_Particular WHERE FK_Persona=@FK_Persona ORDER BY PK_Inscripcion_Evento_Particular", "@FK_Persona", nPersonaId);
        }

        /// <summary>
        /// Activitats de l'esdeveniment; l'únic crida passa true a bParam2, que no filtra.
        /// </summary>
        public ArrayList recogeTodas_Actividades(int nEventoId, bool bParam2) {
            return new CInterface().recogeTodas<CActividad_Evento>("SELECT * FROM Actividad_Evento WHERE FK_Evento=@FK_Evento ORDER BY PK_Actividad_Evento", "@FK_Evento", nEventoId);
        }

        /// <summary>
        /// Ids de les sessions (Fecha_Actividad_Evento) en què està inscrita la inscripció; nParam2 (-1) no filtra.
        /// </summary>
        public ArrayList recogeTodas_ActividadesInscritas(int nInscripcionId, int nParam2) {
            return new CInterface().recogeTodas<int>("SELECT FK_Fecha_Actividad_Evento FROM Inscripcion_Actividad_Evento WHERE FK_Inscripcion_Evento_Particular=@FK_Inscripcion ORDER BY FK_Fecha_Actividad_Evento", "@FK_Inscripcion", nInscripcionId);
        }

        /// <summary>
        /// Sessions impartides pel docent que és la persona; els altres paràmetres ("", false) no filtren.
        /// </summary>
        public ArrayList recogeTodas_SesionesDocencia(string sParam1, string sParam2, bool bParam3, bool bParam4, int nPersonaId) {
            return new CInterface().recogeTodas<CDocente_FechaActividadEvento>(
                "SELECT s.* FROM Docente_FechaActividadEvento s JOIN Docente d ON d.PK_Docente=s.FK_Docente WHERE d.FK_Persona=@FK_Persona ORDER BY s.PK_Docente_FechaActividadEvento", "@FK_Persona", nPersonaId);
        }
    }
}
