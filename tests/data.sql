-- Test data: a classroom one-day event (1) with a student and a teacher, and an online several-day event (2).
-- Faulty rows: an online event with no course of its own (3); an event (4) whose activities have no course record or no accreditation state yet;
-- teaching sessions with no session row or no activity.
INSERT INTO Persona VALUES (1, 'Anna', 'Puig', 'Soler', '12345678A', NULL), (2, 'Jordi', 'Vila', 'Roca', '87654321B', NULL);
INSERT INTO Docente VALUES (1, 2);
INSERT INTO Curso_Syravan VALUES (1, 'Gestió de projectes', 10, 0, 'Presencial'), (2, 'Fiscalitat digital', 20, 5, 'Online'), (4, 'Curs sense estat', 8, 0, 'Presencial');
INSERT INTO Recinto VALUES (1, 'Sala Gran');
INSERT INTO Evento VALUES (1, 'Jornada de gestió', '2025-11-07 09:00:00', '2025-11-07 19:00:00', '', 1, 0, 1, 1),
    (2, 'Curs de fiscalitat', '2025-04-03 10:00:00', '2025-10-31 12:00:00', '', 0, 0, 2, 1),
    (3, 'Curs sense fitxa', '2025-05-05 10:00:00', '2025-05-05 12:00:00', '', 0, 0, 0, 1), (4, 'Taller de lideratge', '2025-06-02 09:00:00', '2025-06-02 13:00:00', '', 1, 0, 0, 1);
INSERT INTO Actividad_Evento VALUES (1, 1, 1, 0), (2, 2, 2, 0), (3, 3, 2, 0), (4, 4, 3, 0), (5, 4, 4, 0);
INSERT INTO Fecha_Actividad_Evento VALUES (1, 1, '2025-11-07 09:00:00', '2025-11-07 14:00:00'), (2, 1, '2025-11-07 16:00:00', '2025-11-07 19:00:00'),
    (3, 2, '2025-04-03 10:00:00', '2025-10-31 12:00:00'), (4, 99, '2025-06-02 09:00:00', '2025-06-02 11:00:00'),
    (5, 4, '2025-06-02 09:00:00', '2025-06-02 11:00:00'), (6, 5, '2025-06-02 11:00:00', '2025-06-02 13:00:00');
INSERT INTO Docente_FechaActividadEvento VALUES (1, 1, 99, 2), (2, 1, 2, 5), (3, 1, 4, 2), (4, 1, 6, 2);
INSERT INTO Acreditacion VALUES (1, 1, 4), (2, 2, 3), (3, 3, 2), (4, 4, 1);
INSERT INTO Estado_Acreditacion VALUES (1, 1, 'PENDIENTE', ''), (2, 1, 'ACREDITADO', 'REF-2025-001'), (3, 2, 'ACREDITADO', 'REF-2025-002'), (4, 3, 'ACREDITADO', 'REF-2025-003');
INSERT INTO Inscripcion_Evento_Particular VALUES (1, 1, 1), (2, 2, 1), (3, 4, 1);
INSERT INTO Inscripcion_Actividad_Evento VALUES (1, 1, 1, 1, 1), (2, 2, 3, 0, 1), (3, 3, 5, 0, 1), (4, 3, 6, 0, 1);
INSERT INTO GrupoTrabajo VALUES (5, 'Fiscalitat');
INSERT INTO Cliente VALUES (3, 'Delegació de Girona');
INSERT INTO Entidad_Acreditacion VALUES (1, 1, 1, 5, 0), (2, 1, 1, 0, 3);
