-- The update server's newer release of OPR: applied after the program's main.sql. An answer is
-- changed, a question added, and question 61 removed (listed in ZTBLDELETED by its Z_PK).
UPDATE ZTBLSETTINGS SET ZSVALUE = '2026-06-01' WHERE ZSNAME = 'AppDateOfRelease';
UPDATE ZTBLSETTINGS SET ZSVALUE = '2' WHERE ZSNAME = 'AppVersionID';
UPDATE ZQUESTIONSAIRS SET ZANSWERTEXT = 'At least a third-class medical certificate, or BasicMed.' WHERE ZQUESTIONID = 40;
INSERT INTO ZQUESTIONS (ZQUESTIONID, ZQUESTIONTEXT) VALUES (160, 'How long is an annual inspection of the $AIRCRAFT$ valid?');
INSERT INTO ZQUESTIONSTESTS (ZQUESTIONID, ZTESTID, ZLINKCHAPTER, ZSORTBY, ZQUESTION, ZTEST) VALUES (160, 1, 2, 8, 160, 1);
INSERT INTO ZQUESTIONSAIRS (ZQUESTIONID, ZAIRCRAFTID, ZANSWERTEXT) VALUES
 (160, 2, 'Until the end of the twelfth calendar month.'), (160, 3, 'Until the end of the twelfth calendar month.');
INSERT INTO ZTBLDELETED (ZTABLENAME, ZDELID) SELECT 'QUESTIONS', Z_PK FROM ZQUESTIONS WHERE ZQUESTIONID = 61;
DELETE FROM ZQUESTIONS WHERE ZQUESTIONID = 61;
