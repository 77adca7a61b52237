// The pages' grids: a JqxGridData reply of webservice.aspx (options, columns and rows) shown as a
// jqxGrid. A selected row goes to the page's function named in the reply's callbacktarget.
var xrmgrid = {
    Load: function (divid, para) {
        $.post('/webservice.aspx', para, function (r) {
            var grid = $('#' + divid);
            if (r.rescode != 'OK') {
                grid.text(r.message);
                return;
            }
            var options = xrmgrid.Set(r.gridconfig);
            options.columns = $.map(r.gridconfig.columns, xrmgrid.Set);
            options.source = new $.jqx.dataAdapter({ localdata: r.griddata, datatype: 'array', datafields: r.gridconfig.datafields });
            grid.jqxGrid(options);
            grid.jqxGrid('clearselection');
            grid.off('rowselect').on('rowselect', function (e) {
                var callback = window[r.callbacktarget];
                if (callback && e.args.row) callback(e.args.row, r);
            });
        }, 'json');
    },

    // A list page: GridLoad shows the grid of cmd; a selected row (RowSelect) or a new record
    // (NewRec) is edited in the middle frame by the page edit (?id=, and the further para).
    ListPage: function (cmd, edit, para) {
        var query = para ? '&' + $.param(para) : '';
        window.GridLoad = function () {
            xrmgrid.Load('jqxgrid1', $.extend({ cmd: cmd, callbacktarget: 'RowSelect' }, para));
        };
        window.RowSelect = function (row, r) {
            $('#imid').attr('src', edit + '?id=' + row[r.entityidfield] + query);
        };
        window.NewRec = function () {
            $('#imid').attr('src', edit + '?id=' + query);
        };
        GridLoad();
    },

    // The options that are set, without the lists and the event scripts.
    Set: function (config) {
        var options = {};
        for (var key in config) {
            if (config[key] !== null && !/^(datafields|columns|groups|on[A-Z].*)$/.test(key)) options[key] = config[key];
        }
        return options;
    }
};
