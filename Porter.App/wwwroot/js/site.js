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

// Type-ahead for the Api's Tiny* lookups: fills a <datalist> with the names the lookup returns
// for the typed text, and calls onPick(item) with the {id, name} whose name was chosen.
function tinyLookup(input, url, onPick) {
    var $input = $(input);
    var $list = $('<datalist></datalist>').attr('id', $input.attr('id') + '-list').insertAfter($input);
    var items = [];
    $input.attr({ list: $list.attr('id'), autocomplete: 'off' });
    $input.on('input', function () {
        var text = $input.val();
        var hit = items.find(function (x) { return x.name === text; });
        if (hit) {
            onPick(hit);
            return;
        }
        if (text.length < 2)
            return;
        $.getJSON(url, { names: text }, function (data) {
            items = data;
            $list.empty();
            data.slice(0, 50).forEach(function (x) { $list.append($('<option></option>').attr('value', x.name)); });
        });
    });
}
