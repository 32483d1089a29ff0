-- Tables read by FapCL. Runs on SQL Server and on SQLite (the stand-in in stubs/SqlServer).
CREATE TABLE Persona (PK_Persona INT PRIMARY KEY, Nombre NVARCHAR(100), Apellido_1 NVARCHAR(100), Apellido_2 NVARCHAR(100), Nif NVARCHAR(20), FechaResidencia DATETIME);
CREATE TABLE Curso_Syravan (PK_Curso_Syravan INT PRIMARY KEY, Nombre_CursoSyravan NVARCHAR(255), Horas_CursoSyravan REAL, Horas_tutorizadas REAL, Modalidad NVARCHAR(50));
CREATE TABLE Recinto (PK_Recinto INT PRIMARY KEY, Nombre NVARCHAR(255));
CREATE TABLE Evento (PK_Evento INT PRIMARY KEY, Nombre NVARCHAR(255), Fecha_Inicio DATETIME, Fecha_Fin DATETIME, Lugar_Realizacion NVARCHAR(255), FK_Recinto INT, Fk_Proyecto INT, Fk_Curso_Syravan INT, Finalizado BIT);
CREATE TABLE Actividad_Evento (PK_Actividad_Evento INT PRIMARY KEY, FK_Evento INT, FK_Curso_Syravan INT, Exigida BIT);
CREATE TABLE Fecha_Actividad_Evento (PK_Fecha_Actividad_Evento INT PRIMARY KEY, FK_Actividad_Evento INT, Inicio DATETIME, Fin DATETIME);
CREATE TABLE Docente (PK_Docente INT PRIMARY KEY, FK_Persona INT);
CREATE TABLE Docente_FechaActividadEvento (PK_Docente_FechaActividadEvento INT PRIMARY KEY, FK_Docente INT, FK_Fecha_Actividad_Evento INT, Horas REAL);
CREATE TABLE Acreditacion (PK_Acreditacion INT PRIMARY KEY, FK_Curso_Syravan INT, Creditos REAL);
CREATE TABLE Estado_Acreditacion (PK_Estado_Acreditacion INT PRIMARY KEY, FK_Acreditacion INT, Estado NVARCHAR(50), Referencia NVARCHAR(100));
CREATE TABLE Inscripcion_Evento_Particular (PK_Inscripcion_Evento_Particular INT PRIMARY KEY, FK_Evento INT, FK_Persona INT);
CREATE TABLE Inscripcion_Actividad_Evento (PK_Inscripcion_Actividad_Evento INT PRIMARY KEY, FK_Inscripcion_Evento_Particular INT, FK_Fecha_Actividad_Evento INT, ExamenAprobado BIT, Asistido BIT);
CREATE TABLE GrupoTrabajo (PK_Grupo_Trabajo INT PRIMARY KEY, Nombre NVARCHAR(255));
CREATE TABLE Cliente (PK_Cliente INT PRIMARY KEY, Nombre_Delegacion NVARCHAR(255));
CREATE TABLE Entidad_Acreditacion (PK_Entidad_Acreditacion INT PRIMARY KEY, FK_Evento INT, Organizadora BIT, FK_Grupo_Trabajo INT, FK_Cliente INT);
