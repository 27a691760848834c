// Porter site scripts.

// Fills a person select with the people whose names match (Api TinyPeople).
function fillPeopleSelect($select, names) {
    $.get('/Api/TinyPeople', { names: names }, function (people) {
        $select.empty().append('<option value="">Select a person</option>');
        $.each(people, function (i, p) { $select.append($('<option>').val(p.id).text(p.name)); });
    });
}

// Search detail page: the inline search form posts here; the answer (the refreshed view, or the
// form again with its errors) replaces the form.
function saveSearchDetail(e) {
    if (e) e.preventDefault();
    var $form = $('#search-detail-edit-form');
    $.post('/Searches/SearchDetailEdit', $form.serialize(), function (html) {
        $('#search-detail-container').html(html);
    });
}

// Search detail page: shows the read-only search again (after cancel or a save elsewhere).
function loadSearchDetailView(e) {
    if (e) e.preventDefault();
    $('#search-detail-container').load('/Searches/SearchDetailView/' + searchIdInt);
}

// Opens an Interfolio position in a new window, from the InterfolioUrlTemplate setting the page carries.
function openInterfolioLink(positionId) {
    var template = $('[data-interfolio-template-url]').data('interfolio-template-url');
    if (template && positionId) {
        window.open(template.replace('{0}', positionId), '_blank');
    }
}
