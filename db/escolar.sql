-- Esquema de la base de datos escolar: sólo las tablas y columnas que usa la impresión del Kardex.

CREATE TABLE dbo.Facultad (
    id_dependencia      VARCHAR(3)   NOT NULL PRIMARY KEY,
    nombre              VARCHAR(200) NOT NULL
);

CREATE TABLE dbo.Carreras (
    clave_carrera       VARCHAR(3)   NOT NULL PRIMARY KEY,
    nombre              VARCHAR(200) NOT NULL,
    nombrecorto         VARCHAR(20)  NOT NULL,
    clave_grado         VARCHAR(1)   NOT NULL
);

CREATE TABLE dbo.PlanesEstudios (
    clave_carrera           VARCHAR(3)   NOT NULL,
    clave_plan_estudios     INT          NOT NULL,
    Area_Especializacion    INT          NOT NULL,
    descripcion             VARCHAR(200) NOT NULL,
    CreditosObligatorios    INT          NOT NULL,
    CreditosOptativosCursar INT          NOT NULL,
    TotalCreditos           INT          NOT NULL,
    PRIMARY KEY (clave_carrera, clave_plan_estudios, Area_Especializacion)
);

CREATE TABLE dbo.TiposMaterias (
    clave_tipo          VARCHAR(2)   NOT NULL PRIMARY KEY,
    nombre              VARCHAR(50)  NOT NULL
);

CREATE TABLE dbo.Materias (
    clave_materia       INT          NOT NULL PRIMARY KEY,
    nombre              VARCHAR(200) NOT NULL,
    clave_habitat       VARCHAR(20)  NOT NULL,
    nivel               INT          NOT NULL,
    clave_tipo          VARCHAR(2)   NOT NULL
);

CREATE TABLE dbo.MateriasxPlanEstudio (
    clave_carrera              VARCHAR(3)   NOT NULL,
    clave_plan_estudios        INT          NOT NULL,
    Clave_Area_Especializacion INT          NOT NULL,
    clave_materia              INT          NOT NULL,
    creditos                   INT          NOT NULL,
    clave_tipo                 VARCHAR(2)   NOT NULL,
    PRIMARY KEY (clave_carrera, clave_plan_estudios, Clave_Area_Especializacion, clave_materia)
);

CREATE TABLE dbo.TiposExamen (
    clave_tipo_examen   INT          NOT NULL PRIMARY KEY,
    nombre              VARCHAR(50)  NOT NULL
);

CREATE TABLE dbo.AreasEspecializacionDescripcion (
    Clave_Area_Especializacion       INT          NOT NULL PRIMARY KEY,
    Descripcion_Area_Especializacion VARCHAR(200) NOT NULL
);

CREATE TABLE dbo.Alumnos (
    clave_unica         BIGINT       NOT NULL PRIMARY KEY,
    apellido_paterno    VARCHAR(50)  NOT NULL,
    apellido_materno    VARCHAR(50)  NOT NULL,
    nombre              VARCHAR(50)  NOT NULL
);

CREATE TABLE dbo.AlumnosCarreras (
    clave_unica                BIGINT     NOT NULL,
    clave_carrera              VARCHAR(3) NOT NULL,
    clave_plan_estudios        INT        NOT NULL,
    generacion                 INT        NOT NULL,
    Clave_area_especializacion INT        NULL,
    PRIMARY KEY (clave_unica, clave_carrera, clave_plan_estudios)
);

CREATE TABLE dbo.AlumnosDatosFacultad (
    clave_unica                     BIGINT       NOT NULL,
    clave_carrera                   VARCHAR(3)   NOT NULL,
    clave_plan_estudios             INT          NOT NULL,
    generacion                      INT          NOT NULL,
    semestre_actual                 INT          NULL,
    promedio_inscripcion            DECIMAL(4,2) NULL,
    promedio                        DECIMAL(4,2) NULL,
    promedio_ponderado              DECIMAL(4,2) NULL,
    materias_cursadas               INT          NULL,
    materias_aprobadas              INT          NULL,
    materias_pendientes             INT          NULL,
    materias_cursadas_obligatorias  INT          NULL,
    materias_aprobadas_obligatorias INT          NULL,
    creditos_cursados               INT          NULL,
    creditos_aprobados              INT          NULL,
    creditos_optativos_cursados     INT          NULL,
    creditos_optativos_pasados      INT          NULL,
    examenes_ordinarios             INT          NULL,
    examenes_extraordinarios        INT          NULL,
    examenes_titulo                 INT          NULL,
    examenes_regularizacion         INT          NULL,
    realizo_tramite_inscripcion     VARCHAR(1)   NULL,
    realizo_colegiatura             VARCHAR(1)   NULL,
    PRIMARY KEY (clave_unica, clave_carrera, clave_plan_estudios, generacion)
);

CREATE TABLE dbo.Kardex (
    id                  INT          NOT NULL PRIMARY KEY,
    clave_unica         BIGINT       NOT NULL,
    cve_carrera         VARCHAR(3)   NOT NULL,
    cve_plan_estudios   INT          NOT NULL,
    clave_materia       INT          NOT NULL,
    clave_ciclo_escolar VARCHAR(9)   NOT NULL,
    periodo             VARCHAR(1)   NOT NULL,
    clave_grupo         VARCHAR(10)  NOT NULL,
    rpe_profesor        INT          NOT NULL,
    clave_tipo_examen   INT          NOT NULL,
    numero_oportunidad  INT          NOT NULL,
    calificacion        VARCHAR(3)   NOT NULL,
    estado_materia      VARCHAR(1)   NOT NULL,
    fecha_acta          DATETIME     NOT NULL,
    id_tipo_modalidad   INT          NULL,
    activo              VARCHAR(1)   NOT NULL
);

CREATE TABLE dbo.AlumnosInscripciones (
    clave_unica                        BIGINT      NOT NULL,
    clave_ciclo_escolar                VARCHAR(9)  NOT NULL,
    periodo                            VARCHAR(1)  NOT NULL,
    cve_carrera                        VARCHAR(3)  NOT NULL,
    cve_plan_estudios                  INT         NOT NULL,
    clave_grupo                        VARCHAR(10) NOT NULL,
    clave_materia                      INT         NOT NULL,
    clave_materia_revalidacion_normal  INT         NULL
);

CREATE TABLE dbo.RevalidacionesTemporales (
    clave_unica              BIGINT     NOT NULL,
    clave_ciclo_escolar      VARCHAR(9) NOT NULL,
    periodo                  VARCHAR(1) NOT NULL,
    clave_carrera            VARCHAR(3) NOT NULL,
    clave_plan_estudios      INT        NOT NULL,
    clave_materia_revalidada INT        NOT NULL
);

-- Renglones temporales del reporte: 52 columnas, en el orden de insertaRenglonKardex.
CREATE TABLE dbo.ImpresionKardex (
    clave_unica         BIGINT       NOT NULL,
    no_reporte          INT          NOT NULL,
    nombre_facultad     VARCHAR(300) NULL,
    nombre_alumno       VARCHAR(200) NULL,
    nombre_carrera      VARCHAR(200) NULL,
    generacion          VARCHAR(10)  NULL,
    clave_plan_estudios VARCHAR(20)  NULL,
    promedio            VARCHAR(10)  NULL,
    fecha_impresion     VARCHAR(100) NULL,
    num                 VARCHAR(5)   NULL,
    clave               VARCHAR(50)  NULL,
    materia             VARCHAR(500) NULL,
    con                 VARCHAR(3)   NULL,
    cre                 VARCHAR(5)   NULL,
    eo                  VARCHAR(3)   NULL,
    fecha_eo            VARCHAR(20)  NULL,
    ee                  VARCHAR(3)   NULL,
    fecha_ee            VARCHAR(20)  NULL,
    et                  VARCHAR(3)   NULL,
    fecha_et            VARCHAR(20)  NULL,
    eo2                 VARCHAR(3)   NULL,
    fecha_eo2           VARCHAR(20)  NULL,
    ee2                 VARCHAR(3)   NULL,
    fecha_ee2           VARCHAR(20)  NULL,
    et2                 VARCHAR(3)   NULL,
    fecha_et2           VARCHAR(20)  NULL,
    reg                 VARCHAR(3)   NULL,
    fecha_reg           VARCHAR(20)  NULL,
    reg2                VARCHAR(3)   NULL,
    fecha_reg2          VARCHAR(20)  NULL,
    reg3                VARCHAR(3)   NULL,
    fecha_reg3          VARCHAR(20)  NULL,
    reg4                VARCHAR(3)   NULL,
    fecha_reg4          VARCHAR(20)  NULL,
    reg5                VARCHAR(3)   NULL,
    fecha_reg5          VARCHAR(20)  NULL,
    reg6                VARCHAR(3)   NULL,
    fecha_reg6          VARCHAR(20)  NULL,
    pas                 VARCHAR(3)   NULL,
    fecha_pas           VARCHAR(20)  NULL,
    id_dependencia      VARCHAR(3)   NULL,
    modalidad_kardex    VARCHAR(1)   NULL,
    mat_cur_obl         VARCHAR(10)  NULL,
    mat_cur_opt         VARCHAR(10)  NULL,
    mat_apr_obl         VARCHAR(20)  NULL,
    mat_apr_opt         VARCHAR(10)  NULL,
    cre_cur_obl         VARCHAR(10)  NULL,
    cre_cur_opt         VARCHAR(10)  NULL,
    cre_apr_obl         VARCHAR(20)  NULL,
    cre_apr_opt         VARCHAR(20)  NULL,
    mat_opt_nec         VARCHAR(20)  NULL,
    desc_area_esp       VARCHAR(200) NULL
);
