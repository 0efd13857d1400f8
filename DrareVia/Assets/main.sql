-- Content of the default group, OPR (GroupID 1). While locked only questions whose ids are
-- multiples of 20 are shown; 21, 41, 61 and 141 are the ones the demo hides.
INSERT INTO ZTBLSETTINGS (ZSNAME, ZSVALUE) VALUES
 ('GroupID', '1'), ('AppVersionID', '1'), ('AppVersionName', 'OPR'), ('AppDateOfRelease', '2026-01-15');

INSERT INTO ZTESTS (ZTESTID, ZTESTNAME, ZGROUPID, ZSORTBY) VALUES
 (1, 'Private Pilot Oral Exam', 1, 1), (2, 'Private Pilot Aircraft Knowledge', 1, 2);

INSERT INTO ZCHAPTERS (ZCHAPTERID, ZCHAPTERNAME, ZSORTBY) VALUES
 (1, 'Pilot Qualifications', 1), (2, 'Airworthiness', 2), (3, 'Performance and Limitations', 3), (4, 'Multi-Engine Operations', 4);

INSERT INTO ZAIRS (ZAIRID, ZAIRNAME) VALUES (2, 'Cessna 150'), (3, 'Cessna 152');

INSERT INTO ZQUESTIONS (ZQUESTIONID, ZQUESTIONTEXT) VALUES
 (20, 'What are V<sub>X</sub> and V<sub>Y</sub> of the $AIRCRAFT$?'),
 (21, 'Which documents must be on board the $AIRCRAFT$?'),
 (40, 'Which medical certificate does a private pilot need?'),
 (60, 'Which inspections keep the $AIRCRAFT$ airworthy? {{FIG1}}'),
 (61, 'Who is responsible for the airworthiness of the aircraft?'),
 (80, 'What is the demonstrated crosswind component of the $AIRCRAFT$?'),
 (100, 'What is V<sub>MC</sub> of the $AIRCRAFT$?'),
 (120, 'How much fuel does the $AIRCRAFT$ hold?'),
 (140, 'Which engine powers the $AIRCRAFT$?'),
 (141, 'What oil does the $AIRCRAFT$ use?');

INSERT INTO ZQUESTIONSTESTS (ZQUESTIONID, ZTESTID, ZLINKCHAPTER, ZSORTBY, ZQUESTION, ZTEST) VALUES
 (20, 1, 1, 1, 20, 1), (21, 1, 1, 2, 21, 1), (40, 1, 1, 3, 40, 1), (60, 1, 2, 4, 60, 1), (61, 1, 2, 5, 61, 1),
 (80, 1, 3, 6, 80, 1), (100, 1, 4, 7, 100, 1), (120, 2, 3, 1, 120, 2), (140, 2, 3, 2, 140, 2), (141, 2, 3, 3, 141, 2);

-- The same answer for both aircraft; the $NAME$ placeholders take each aircraft's values.
CREATE TEMP TABLE ANSWERS (QUESTIONID INTEGER, ANSWER TEXT);
INSERT INTO ANSWERS VALUES
 (20, 'V<sub>X</sub> is $VX$ knots and V<sub>Y</sub> is $VY$ knots.'),
 (21, 'ARROW: airworthiness certificate, registration, operating limitations and weight and balance.'),
 (40, 'At least a third-class medical certificate.'),
 (60, 'An annual inspection, and a 100-hour inspection when used for hire.'),
 (61, 'The owner or operator.'),
 (80, '$XWIND$ knots.'),
 (100, '$VMC$ knots.'),
 (120, '$FUELCAPS$ gallons, $USEFUELS$ of them usable.'),
 (140, 'A $HP$ horsepower $ENGINE$.'),
 (141, 'Aviation oil of the grade the operating handbook names.');
INSERT INTO ZQUESTIONSAIRS (ZQUESTIONID, ZAIRCRAFTID, ZANSWERTEXT)
 SELECT QUESTIONID, AIRCRAFTID, ANSWER FROM ANSWERS, (SELECT 2 AS AIRCRAFTID UNION ALL SELECT 3) ORDER BY AIRCRAFTID, QUESTIONID;

INSERT INTO ZDEFINITIONS (ZTERMID, ZDEFINITION) VALUES
 (1, '<p><b>V<sub>X</sub></b>: the speed of the best angle of climb.</p>');
INSERT INTO ZQUESTIONSTERMS (ZQUESTIONID, ZTERMID) VALUES (20, 1);

-- Every variable of each aircraft; an empty value hides the questions that name it.
INSERT INTO ZVARIABLES (ZAIRCRAFT, ZVARNAME, ZVARVALUE) VALUES
 (2, '$KNOTS$', '1'), (2, '$ME$', '0'), (2, '$FLAPS$', '1'), (2, '$RG$', '0'), (2, '$VX$', '55'), (2, '$VY$', '68'),
 (2, '$VS0$', '42'), (2, '$VS1$', '47'), (2, '$VNO$', '104'), (2, '$VNE$', '141'), (2, '$VA$', '97'),
 (2, '$VGLIDE$', '60'), (2, '$VFE$', '85'), (2, '$VLE$', ''), (2, '$VLO$', ''), (2, '$VMC$', ''), (2, '$VYSE$', ''),
 (2, '$VXSE$', ''), (2, '$VSSE$', ''), (2, '$OILCAP$', '6'), (2, '$OILMIN$', '4'), (2, '$MGW$', '1600'),
 (2, '$ENDURANCE$', '3.5'), (2, '$VOLT$', '14'), (2, '$VAT$', ''), (2, '$FUELCAPS$', '26'), (2, '$FUELCAPX$', '38'),
 (2, '$USEFUELS$', '22.5'), (2, '$USEFUELX$', '35'), (2, '$SVCEIL$', '14000'), (2, '$USELOAD$', '500'),
 (2, '$MAXBAGS$', '120'), (2, '$WINGLOAD$', '10.2'), (2, '$PWRLOAD$', '16'), (2, '$RUNUPRPM$', '1700'),
 (2, '$MAGDROP$', '150'), (2, '$MAGDIFF$', '75'), (2, '$MAXOILT$', '240'), (2, '$MINOILP$', '10'),
 (2, '$MAXOILP$', '100'), (2, '$XWIND$', '12'), (2, '$ENGINE$', 'Continental O-200-A'),
 (2, '$PROPELLER$', 'McCauley fixed pitch'), (2, '$WINGSPAN$', '33'), (2, '$LENGTH$', '23'), (2, '$HEIGHT$', '8.5'),
 (2, '$CLIMBSPEED$', '70'), (2, '$ENRCLIMBSPEED$', '75'), (2, '$OILPRESS$', '30-60'), (2, '$GPH$', '6'), (2, '$HP$', '100');
INSERT INTO ZVARIABLES (ZAIRCRAFT, ZVARNAME, ZVARVALUE)
 SELECT 3, ZVARNAME, CASE ZVARNAME WHEN '$VY$' THEN '67' WHEN '$VS0$' THEN '35' WHEN '$VS1$' THEN '40'
  WHEN '$VNO$' THEN '111' WHEN '$VNE$' THEN '149' WHEN '$VA$' THEN '104' WHEN '$MGW$' THEN '1670'
  WHEN '$HP$' THEN '110' WHEN '$ENGINE$' THEN 'Lycoming O-235-L2C' ELSE ZVARVALUE END
 FROM ZVARIABLES WHERE ZAIRCRAFT = 2 ORDER BY Z_PK;
