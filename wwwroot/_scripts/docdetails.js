// Details of a document (docdetails.aspx, in the right frame of the documents page): an inbox
// file is deleted or filed, an archived document edited, its steps, notes and storno posted back;
// the partner field completes from the partners, the future file name is previewed, a PDF dropped
// on the upload box goes into the inbox.
$(document).ready(function () {
    if ($('ul.tabs').length) M.Tabs.init($('ul.tabs')[0]);

    $.post('/webservice.aspx', { cmd: 'get_combo_partner' }, function (r) {
        $('#partnername').autocomplete({
            source: $.map(r.data || [], function (p) { return { label: p.name, value: p.name, id: p.partnerid }; }),
            select: function (e, ui) {
                WC.FieldSet('wc_doc_partnerid', ui.item.id);
                $('#partnername').val(ui.item.value);
                docdetails_FileNamePreview();
            }
        });
    }, 'json');
    $('#partnername, [id^="wc_doc_"][data-dirty]').change(docdetails_FileNamePreview);
    if ($('#wc_doc_catid').length) docdetails_FileNamePreview();

    var form = $('form.dropzone')[0];
    if (form) {
        Dropzone.autoDiscover = false;
        var dropzone = form.dropzone || new Dropzone(form);
        dropzone.options.acceptedFiles = 'application/pdf,.pdf';
        dropzone.on('success', function (file, r) {
            if (typeof r == 'string') r = JSON.parse(r);
            docdetails_Show('hash=' + r.data);
        });
    }
});

// The documents page shows its grid again, and this frame the given document (or the upload box).
function docdetails_Show(key) {
    if (parent != window && parent.docs_GridLoad) {
        parent.docs_GridLoad();
        parent.$('#imid').attr('src', 'docpreview.aspx?' + key);
    }
    location.href = 'docdetails.aspx?' + key;
}

function docdetails_FileNamePreview() {
    $.post('/webservice.aspx', {
        cmd: 'get_fnpreview', partnername: $('#partnername').val(),
        rc: encodeURIComponent(JSON.stringify($.extend({}, doc_rec, WC.Record('doc', true))))
    }, function (r) {
        $('#fnpreview').text(r.rescode == 'OK' ? 'Dateiname: ' + r.data : '');
    }, 'json');
}

function DeleteFromInbox() {
    WC.Service({ cmd: 'get_inboxdelete', hash: inboxhash }, function () {
        docdetails_Show('id=');
    });
}

function SaveNew() {
    WC.Service({ cmd: 'doc_new', hash: inboxhash, partnername: $('#partnername').val(), rc: WC.Record('doc', true) }, function (r) {
        docdetails_Show('id=' + r.data);
    });
}

function SaveRecord() {
    var rc = WC.Record('doc', true);
    rc.docid = $('#wc_doc').val();
    WC.Service({ cmd: 'doc_upd', partnername: $('#partnername').val(), rc: rc }, function (r) {
        docdetails_Show('id=' + r.data);
    });
}

function Storno(doclogid) {
    Go('Action_Storno', doclogid, '', '', '');
}

function ExecFooterFunc() {
    if ($('#footerfunc').val()) Go($('#footerfunc').val(), '', '', '', '');
}
