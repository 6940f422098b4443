-- Base ObdDiagScan.DataBase : liste des constructeurs lue par Page_Accueil_Constructeurs
-- (Code_SQLite : SELECT * FROM Constructeur_Parameter).
-- Constructeur : nom affiché ; reg_trame : marché du constructeur ; image_nom_fichier : logo
-- (ressources\images_source\) ; Required : OBD-REQUIRED, 0 ou 1.

CREATE TABLE Constructeur_Parameter (
	Constructeur TEXT NOT NULL,
	reg_trame TEXT NOT NULL,
	image_nom_fichier TEXT NOT NULL,
	Required INTEGER NOT NULL
);

INSERT INTO Constructeur_Parameter (Constructeur, reg_trame, image_nom_fichier, Required) VALUES
	('Citroen', 'EU', 'citroen.png', 1),
	('Fiat', 'EU', 'fiat.png', 1),
	('Ford', 'US', 'ford.png', 1),
	('Opel', 'EU', 'opel.png', 1),
	('Peugeot', 'EU', 'peugeot.png', 1),
	('Renault', 'EU', 'renault.png', 1),
	('Toyota', 'JP', 'toyota.png', 1),
	('Volkswagen', 'EU', 'volkswagen.png', 1);

-- Tables des pages des défauts (Page_DTC, DTC_permanent) dont le nom est écrit dans le code.
-- Les tables dont le nom est un texte caché (table générique de Page_DTC, tables et colonnes de
-- Page_DTC_unconfirmed) ne sont pas créées.

-- Table générique de DTC_permanent (Variables_globales.TableStandard)
CREATE TABLE dtc (
  dtc_or_aft TEXT PRIMARY KEY,
  libelle_etat_basique TEXT NOT NULL,
  description_basique TEXT NOT NULL,
  libelle_etat_permanent TEXT NOT NULL,
  description_permanent TEXT NOT NULL
);
INSERT INTO dtc VALUES ('P0133', 'Sonde à oxygène : réponse lente (rangée 1, sonde 1)',
  'Le signal de la sonde à oxygène amont de la rangée 1 bascule trop lentement entre riche et pauvre.',
  'Défaut permanent : sonde à oxygène lente (rangée 1, sonde 1)',
  'Le code reste enregistré tant que le calculateur n''a pas revu la sonde fonctionner correctement pendant les cycles de conduite.');
INSERT INTO dtc VALUES ('P0171', 'Mélange trop pauvre (rangée 1)',
  'La correction de richesse de la rangée 1 atteint sa limite côté riche : prise d''air, débitmètre encrassé ou pression d''essence faible.',
  'Défaut permanent : mélange trop pauvre (rangée 1)',
  'Le code reste enregistré tant que le calculateur n''a pas revu une correction de richesse normale pendant les cycles de conduite.');
INSERT INTO dtc VALUES ('P0300', 'Ratés d''allumage aléatoires ou multiples',
  'Le calculateur détecte des ratés de combustion sur plusieurs cylindres, ou sans cylindre précis.',
  'Défaut permanent : ratés d''allumage',
  'Le code reste enregistré tant que le calculateur n''a pas revu une combustion sans ratés pendant les cycles de conduite.');
INSERT INTO dtc VALUES ('P0420', 'Efficacité du catalyseur sous le seuil (rangée 1)',
  'Les sondes à oxygène amont et aval montrent que le catalyseur de la rangée 1 ne stocke plus assez d''oxygène.',
  'Défaut permanent : catalyseur inefficace (rangée 1)',
  'Le code reste enregistré tant que le calculateur n''a pas revu un catalyseur efficace pendant les cycles de conduite.');

-- Code tiré au hasard par la case Démo de DTC_permanent (id de 1 au nombre de lignes)
CREATE TABLE dtc_demo (
  id INTEGER PRIMARY KEY,
  dtc_or_aft TEXT NOT NULL
);
INSERT INTO dtc_demo VALUES (1, 'P0133');
INSERT INTO dtc_demo VALUES (2, 'P0171');
INSERT INTO dtc_demo VALUES (3, 'P0300');
INSERT INTO dtc_demo VALUES (4, 'P0420');

-- Code tiré au hasard par la case Demo de Page_DTC (id de 1 au nombre de lignes)
CREATE TABLE P0600 (
  id INTEGER PRIMARY KEY,
  Descr TEXT NOT NULL
);
INSERT INTO P0600 VALUES (1, 'P0133');
INSERT INTO P0600 VALUES (2, 'P0171');
INSERT INTO P0600 VALUES (3, 'P0300');
INSERT INTO P0600 VALUES (4, 'P0420');

-- Table des codes d'un constructeur : nommée par son nom (colonne Constructeur de
-- Constructeur_Parameter) ; Page_DTC y lit Code/Ref/Description/Ref_permanent/Desc_permanent et
-- DTC_permanent dtc_or_aft/libelle_etat_basique/description_basique/libelle_etat_permanent/description_permanent
CREATE TABLE Toyota (
  Code TEXT PRIMARY KEY,
  Ref TEXT NOT NULL,
  Description TEXT NOT NULL,
  Ref_permanent TEXT NOT NULL,
  Desc_permanent TEXT NOT NULL,
  dtc_or_aft TEXT NOT NULL,
  libelle_etat_basique TEXT NOT NULL,
  description_basique TEXT NOT NULL,
  libelle_etat_permanent TEXT NOT NULL,
  description_permanent TEXT NOT NULL
);
INSERT INTO Toyota VALUES ('P1349', 'Calage variable des soupapes (VVT) : défaut (rangée 1)',
  'Le calage de l''arbre à cames d''admission ne suit pas la consigne du calculateur.',
  'Défaut permanent : calage variable des soupapes (rangée 1)',
  'Le code reste enregistré tant que le calculateur n''a pas revu le calage suivre sa consigne pendant les cycles de conduite.',
  'P1349', 'Calage variable des soupapes (VVT) : défaut (rangée 1)',
  'Le calage de l''arbre à cames d''admission ne suit pas la consigne du calculateur.',
  'Défaut permanent : calage variable des soupapes (rangée 1)',
  'Le code reste enregistré tant que le calculateur n''a pas revu le calage suivre sa consigne pendant les cycles de conduite.');
