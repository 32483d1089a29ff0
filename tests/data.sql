-- Test data: a classroom one-day event (1) with a student and a teacher, and an online several-day event (2).
INSERT INTO Persona VALUES (1, 'Anna', 'Puig', 'Soler', '12345678A', NULL), (2, 'Jordi', 'Vila', 'Roca', '87654321B', NULL);
INSERT INTO Docente VALUES (1, 2);
INSERT INTO Curso_Syravan VALUES (1, 'Gestió de projectes', 10, 0, 'Presencial'), (2, 'Fiscalitat digital', 20, 5, 'Online');
INSERT INTO Recinto VALUES (1, 'Sala Gran');
INSERT INTO Evento VALUES (1, 'Jornada de gestió', '2025-11-07 09:00:00', '2025-11-07 19:00:00', '', 1, 0, 1, 1),
    (2, 'Curs de fiscalitat', '2025-04-03 10:00:00', '2025-10-31 12:00:00', '', 0, 0, 2, 1);
INSERT INTO Actividad_Evento VALUES (1, 1, 1, 0), (2, 2, 2, 0);
INSERT INTO Fecha_Actividad_Evento VALUES (1, 1, '2025-11-07 09:00:00', '2025-11-07 14:00:00'), (2, 1, '2025-11-07 16:00:00', '2025-11-07 19:00:00'),
    (3, 2, '2025-04-03 10:00:00', '2025-10-31 12:00:00');
INSERT INTO Docente_FechaActividadEvento VALUES (1, 1, 2, 5);
INSERT INTO Acreditacion VALUES (1, 1, 4), (2, 2, 3);
INSERT INTO Estado_Acreditacion VALUES (1, 1, 'PENDIENTE', ''), (2, 1, 'ACREDITADO', 'REF-2025-001'), (3, 2, 'ACREDITADO', 'REF-2025-002');
INSERT INTO Inscripcion_Evento_Particular VALUES (1, 1, 1), (2, 2, 1);
INSERT INTO Inscripcion_Actividad_Evento VALUES (1, 1, 1, 1, 1), (2, 2, 3, 0, 1);
INSERT INTO GrupoTrabajo VALUES (5, 'Fiscalitat');
INSERT INTO Cliente VALUES (3, 'Delegació de Girona');
INSERT INTO Entidad_Acreditacion VALUES (1, 1, 1, 5, 0), (2, 1, 1, 0, 3);
