/*
 * Plain classes that each hold one row of the table they are named after, filled by
 * CInterface.recogeTodas through getObj, which uses reflection. Each public field reads the column
 * whose name is the field name with its first two characters and then its leading lowercase
 * letters removed, so m_nPK_Persona reads PK_Persona and m_Asistido reads Asistido. If a field has
 * no matching column, the read throws; recogeTodas catches and logs the error and returns only the
 * rows gathered before it. A NULL column is skipped, so the field keeps its initial value.
 */
using System;

namespace FapCL {

    // Files de les taules homònimes (sense la C): cada camp m_xNom llegeix la columna Nom.

    public class CPersona {
        public int m_nPK_Persona;
        /// <summary>
        /// The "" initial values matter here: NULL columns are skipped, so a string field stays ""
        /// rather than null.
        /// </summary>
        public string m_sNombre = "";
        public string m_sApellido_1 = "";
        public string m_sApellido_2 = "";
        public string m_sNif = "";
        public DateTime m_dFechaResidencia;
    }

    public class CFecha_Actividad_Evento {
        public int m_nFK_Actividad_Evento;
        public DateTime m_dtInicio;
        public DateTime m_dtFin;
    }

    public class CDocente {
        public int m_nPK_Docente;
    }

    public class CDocente_FechaActividadEvento {
        public int m_nPK_Docente_FechaActividadEvento;
        public int m_nFK_Fecha_Actividad_Evento;
        public float m_fHoras;
    }

    public class CCurso_Syravan {
        public string m_sNombre_CursoSyravan = "";
        public float m_fHoras_CursoSyravan;
        public float m_fHoras_tutorizadas;
        public string m_sModalidad = "";
    }

    public class CEstado_Acreditacion {
        public string m_sEstado = "";
        public string m_sReferencia = "";
    }

    public class CInscripcion_Evento_Particular {
        public int m_nPK_Inscripcion_Evento_Particular;
        public int m_nFK_Evento;
    }

    public class CInscripcion_Actividad_Evento {
        public bool m_bExamenAprobado;
        public bool m_Asistido;
    }

    public class CRecinto {
        public string m_sNombre = "";
    }

    public class CEntidad_Acreditacion {
        public bool m_bOrganizadora;
        public int m_nFK_Grupo_Trabajo;
        public int m_nFK_Cliente;
    }

    public class CGrupoTrabajo {
        public int m_nPK_Grupo_Trabajo;
        public string m_sNombre = "";
    }

    public class CCliente {
        public string m_sNombre_Delegacion = "";
    }
}
