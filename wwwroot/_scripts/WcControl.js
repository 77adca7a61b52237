// Client side of the WcControls: the record store of the edit pages, the changed marks of the
// data controls, the yes/no radios, the date/time pickers and the calls to the JSON web service.
var WC = {
    DataRows: {},

    // Sets a data control's value and marks it changed.
    FieldSet: function (id, value) {
        $('#' + id).val(value).attr('data-dirty', '1');
    },

    // A yes/no radio: its 1/0 goes into the hidden input of the control (as true/false when the
    // control holds those).
    YesNo_Click: function (radio) {
        var hidden = $('#' + radio.name.replace(/_radio$/, ''));
        var yes = radio.value == '1';
        hidden.val(/^(true|false)$/.test(hidden.val()) ? String(yes) : (yes ? '1' : '0')).attr('data-dirty', '1');
    },

    // The data controls wc_<table>_<column> of a record as { column: value }: the changed ones,
    // or all.
    Record: function (table, all) {
        var rec = {};
        $('[id^="wc_' + table + '_"][data-dirty]').each(function () {
            if (all || $(this).attr('data-dirty') == '1') rec[this.id.substr(table.length + 4)] = $(this).val();
        });
        return rec;
    },

    // Posts to webservice.aspx (a record in para.rc goes as URI-escaped JSON) and shows the
    // answer's message; done gets the answer when it is OK.
    Service: function (para, done) {
        if (para.rc) para.rc = encodeURIComponent(JSON.stringify(para.rc));
        $.post('/webservice.aspx', para, function (r) {
            WC.Flash(r.message, r.rescode == 'OK' ? 'OK' : 'Error');
            if (r.rescode == 'OK' && done) done(r);
        }, 'json');
    },

    // Saves the record of an edit page (a new one with all its fields, else the changed ones);
    // the list page around the frame shows its grid again.
    SaveRecord: function (table, done) {
        var key = $('#wc_' + table);
        WC.Service({ cmd: 'createupdate', table: table, rcid: key.val(), rc: WC.Record(table, !key.val()) }, function (r) {
            key.val(r.data2[key.attr('data-primarykeyfield')]);
            $('[data-dirty]').attr('data-dirty', '0');
            if (parent.GridLoad) parent.GridLoad();
            if (done) done(r);
        });
    },

    // Deletes the record of an edit page (para: the service call); the frame then offers a new one.
    DeleteRecord: function (para) {
        WC.Service($.extend({ rcid: $('#wc_' + para.table).val() }, para), function () {
            if (parent.GridLoad) parent.GridLoad();
            location.href = location.pathname + location.search.replace(/([?&]id=)[^&]*/, '$1');
        });
    },

    // The pairs of the page's nnupdate: its key with each key whose yes/no choice nn_<key> is yes.
    SaveNnUpdate: function () {
        nnupdate.fkvalues = $('input[type=hidden][id^="nn_"]').filter(function () { return /^(1|true)$/i.test(this.value); })
            .map(function () { return this.id.substr(3); }).get();
        WC.Service({ cmd: 'nnupdate', nnupdate: encodeURIComponent(JSON.stringify(nnupdate)) });
    },

    Flash: function (text, typ) {
        var box = $('#flashalertbox').length ? $('#flashalertbox') : $('#flashinfo');
        box.empty().append($('<p id="Flashinfo"/>').addClass(typ).text(text));
    }
};

$(document).ready(function () {
    $(document).on('change', '[data-dirty]', function () {
        $(this).attr('data-dirty', '1');
    });

    var dates = $('input[data-controltype=DateTime]');
    if (dates.length) $.datetimepicker.setLocale('de');
    dates.each(function () {
        var input = $(this);
        var time = input.attr('data-showtime') == 'True';
        if (input.is(':disabled')) return;
        input.datetimepicker({
            format: time ? 'd.m.Y H:i' : 'd.m.Y',
            datepicker: input.attr('data-showdate') == 'True',
            timepicker: time,
            dayOfWeekStart: 1
        });
        $('#' + this.id + '_icon').click(function () { input.datetimepicker('show'); });
        $('#' + this.id + '_iconDel').click(function () { input.val('').change(); });
    });
});
