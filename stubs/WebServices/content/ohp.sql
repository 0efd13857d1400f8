-- The update server's content of OHP, a helicopter group; its questions use the rotor-direction
-- words that the chosen rotor direction renders. Its aircraft has no configuration, so an aircraft
-- placeholder ($ENGINE$) renders empty.
INSERT INTO ZTBLSETTINGS (ZSNAME, ZSVALUE) VALUES
 ('GroupID', '8'), ('AppVersionID', '1'), ('AppVersionName', 'OHP'), ('AppDateOfRelease', '2026-03-01');
INSERT INTO ZTESTS (ZTESTID, ZTESTNAME, ZGROUPID, ZSORTBY) VALUES (8, 'Helicopter Private Pilot Oral Exam', 8, 1);
INSERT INTO ZCHAPTERS (ZCHAPTERID, ZCHAPTERNAME, ZSORTBY) VALUES (8, 'Helicopter Aerodynamics', 1);
INSERT INTO ZAIRS (ZAIRID, ZAIRNAME) VALUES (12, 'Robinson R22');
INSERT INTO ZQUESTIONS (ZQUESTIONID, ZQUESTIONTEXT) VALUES
 (800, 'Which pedal counters the torque of the main rotor of the $AIRCRAFT$?'),
 (820, 'Which way does the $AIRCRAFT$ yaw when power is added?');
INSERT INTO ZQUESTIONSTESTS (ZQUESTIONID, ZTESTID, ZLINKCHAPTER, ZSORTBY, ZQUESTION, ZTEST) VALUES
 (800, 8, 8, 1, 800, 8), (820, 8, 8, 2, 820, 8);
INSERT INTO ZQUESTIONSAIRS (ZQUESTIONID, ZAIRCRAFTID, ZANSWERTEXT) VALUES
 (800, 12, 'The %LEFT% pedal, as the main rotor turns %COUNTERCLOCKWISE% seen from above.'),
 (820, 12, 'To the %RIGHT%, so more %LEFT% pedal is needed$ENGINE$.');
