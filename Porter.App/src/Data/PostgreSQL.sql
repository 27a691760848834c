-- Objects that the EF model cannot make, for PostgreSQL. Run once, after the model's tables exist.

-- The Workday candidate merge report: candidate persons (not in Workday) that match a Workday
-- person by name, or whose search's Interfolio position is the one Workday holds for the person.
CREATE VIEW dbo."WorkdayCandidateMatches" AS
SELECT c."Id" AS "CandidateId", w."Id" AS "WorkdayId"
FROM "Persons" c
JOIN "Persons" w ON w."IsInWorkday" AND w."Id" <> c."Id"
    AND ((lower(w."LastName") = lower(c."LastName") AND lower(w."FirstName") = lower(c."FirstName"))
        OR w."WDIFPositionId" IN (SELECT s."IFPositionId" FROM "Applicants" a JOIN "Searches" s ON s."Id" = a."SearchId" WHERE a."PersonId" = c."Id"))
WHERE NOT c."IsInWorkday";

-- Merges a candidate person into a Workday person (ReportsRepository.PostWorkdayCandidateMergeAsync):
-- the candidate's records move to the Workday person and the candidate person is removed.
-- Returns one row: success flag, message. The parameter names are quoted as Npgsql names them.
CREATE PROCEDURE dbo.spMergeWorkdayCandidate("canId" integer, "wdId" integer, "userName" text,
    INOUT success boolean DEFAULT NULL, INOUT message text DEFAULT NULL)
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE "Applicants" SET "PersonId" = "wdId", "ModifiedBy" = "userName", "ModifiedOn" = localtimestamp WHERE "PersonId" = "canId";
    UPDATE "Milestones" SET "PersonId" = "wdId", "ModifiedBy" = "userName", "ModifiedOn" = localtimestamp WHERE "PersonId" = "canId";
    UPDATE "Degrees" SET "PersonId" = "wdId" WHERE "PersonId" = "canId";
    UPDATE "SearchCommitteeMembers" SET "PersonId" = "wdId" WHERE "PersonId" = "canId";
    UPDATE "InclusiveSearchDiscussions" SET "PersonId" = "wdId" WHERE "PersonId" = "canId";
    UPDATE "CommitteeMembers" SET "PersonId" = "wdId" WHERE "PersonId" = "canId";
    UPDATE "AcademicUnitRoles" SET "PersonId" = "wdId" WHERE "PersonId" = "canId";
    UPDATE "LetterStakeholders" SET "PersonId" = "wdId" WHERE "PersonId" = "canId";
    UPDATE "LetterStakeholderLookups" SET "PersonId" = "wdId" WHERE "PersonId" = "canId";
    UPDATE "VoteParticipants" SET "PersonId" = "wdId" WHERE "PersonId" = "canId";
    DELETE FROM dbo."WorkdayCandidateMergeIgnores" WHERE "CandidatePersonId" = "canId";
    DELETE FROM "Persons" WHERE "Id" = "canId" AND NOT "IsInWorkday";
    IF NOT FOUND THEN
        RAISE EXCEPTION 'Candidate person % not found.', "canId";
    END IF;
    success := true;
    message := 'Merged.';
EXCEPTION WHEN OTHERS THEN
    success := false;
    message := SQLERRM;
END
$$;

-- A person's UPI, NetId and work e-mail are unique (PersonsRepository.PostEditPerson leaves this to
-- the database). Persons without one (NULL) may be many.
ALTER TABLE "Persons" ADD CONSTRAINT "UQ_Persons_UPI" UNIQUE ("UPI"),
    ADD CONSTRAINT "UQ_Persons_NetId" UNIQUE ("NetId"),
    ADD CONSTRAINT "UQ_Persons_PrimaryWorkEmail" UNIQUE ("PrimaryWorkEmail");
