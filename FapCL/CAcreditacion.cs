using System;

namespace FapCL {

    /// <summary>
    /// Acreditació d'un curs (taula Acreditacion).
    /// </summary>
    public class CAcreditacion {
        public int m_nPK_Acreditacion;
        public float m_fCreditos;

        /// <summary>
        /// L'estat més recent de l'acreditació, o null.
        /// </summary>
        public CEstado_Acreditacion recoge_UltimoEstado() {
            return new CInterface().recoge<CEstado_Acreditacion>("SELECT * FROM Estado_Acreditacion WHERE FK_Acreditacion=@FK_Acreditacion ORDER BY PK_Estado_Acreditacion DESC", "@FK_Acreditacion", m_nPK_Acreditacion);
        }
    }
}
