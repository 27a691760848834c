// Porter site scripts.

// Fills a person select with the people whose names match (Api TinyPeople).
function fillPeopleSelect($select, names) {
    $.get('/Api/TinyPeople', { names: names }, function (people) {
        $select.empty().append('<option value="">Select a person</option>');
        $.each(people, function (i, p) { $select.append($('<option>').val(p.id).text(p.name)); });
    });
}
