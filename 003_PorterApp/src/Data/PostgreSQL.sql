-- Objects that the EF model cannot make, for PostgreSQL. Run once, after the model's tables exist.

-- The Workday candidate merge report: candidate persons (not in Workday) whose names match a
-- Workday person.
CREATE VIEW dbo."WorkdayCandidateMatches" AS
SELECT c."Id" AS "CandidateId", w."Id" AS "WorkdayId"
FROM "Persons" c
JOIN "Persons" w ON w."IsInWorkday" AND w."Id" <> c."Id"
    AND lower(w."LastName") = lower(c."LastName") AND lower(w."FirstName") = lower(c."FirstName")
WHERE NOT c."IsInWorkday";
