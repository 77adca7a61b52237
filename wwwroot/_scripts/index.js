// Documents page (index.aspx): the grid by folder, open steps and search; the selected document
// in the middle (preview, history, search) and right (details) frames.
var docs_selected = null;

$(document).ready(function () {
    docs_GridLoad();
    $.post('/webservice.aspx', { cmd: 'get_sysinfo', userid: userid }, function (r) {
        $('#IndexSysInfo').html(r.rescode == 'OK' ? r.data : r.message);
    }, 'json');
});

function docs_GridLoad() {
    xrmgrid.Load('jqxgrid1', $.extend({}, actFilter, { callbacktarget: 'docs_RowSelect' }));
}

function docs_FilterSet(ctl) {
    actFilter[ctl.name.replace('actFilter_', '')] = $(ctl).val();
    docs_GridLoad();
}

// An inbox file by its hash, an archived document (hash 0) by its id.
function docs_Key(row) {
    return row.inboxhash != 0 ? 'hash=' + row.inboxhash : 'id=' + row.docid;
}

function docs_RowSelect(row) {
    docs_selected = row;
    Preview_Doc();
    $('#iright').attr('src', 'docdetails.aspx?' + docs_Key(row));
}

function Preview_Suche() {
    $('#imid').attr('src', 'docfilter.aspx?filter=' + encodeURIComponent(JSON.stringify(actFilter)));
}

// The row selected in the grid, else the document the page was opened for (its reposted id/hash).
function docs_Current() {
    if (docs_selected) return docs_selected;
    var id = $('#id').val(), hash = $('#hash').val();
    return hash != 0 || /[1-9a-f]/.test(id) ? { docid: id, inboxhash: hash || 0 } : null;
}

function Preview_Hist() {
    var row = docs_Current();
    if (row && row.inboxhash == 0) $('#imid').attr('src', 'dochistory.aspx?id=' + row.docid);
}

function Preview_Doc() {
    var row = docs_Current();
    if (row) $('#imid').attr('src', 'docpreview.aspx?' + docs_Key(row));
}
