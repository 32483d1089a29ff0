using System;

namespace FapCL {

    /// <summary>
    /// Activitat d'un esdeveniment (taula Actividad_Evento).
    /// </summary>
    public class CActividad_Evento {
        public int m_nPK_Actividad_Evento;
        public int m_nFK_Evento;
        public int m_nFK_Curso_Syravan;
        public bool m_bExigida;

        /// <summary>
        /// Sessió (data) per id.
        /// </summary>
        public CFecha_Actividad_Evento recoge_Fecha(int nFechaId) {
            return new CInterface().recoge<CFecha_Actividad_Evento>("SELECT * FROM Fecha_Actividad_Evento WHERE PK_Fecha_Actividad_Evento=@PK_Fecha_Actividad_Evento", "@PK_Fecha_Actividad_Evento", nFechaId);
        }
    }
}
