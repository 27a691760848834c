// Porter site scripts.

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
